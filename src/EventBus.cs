/*
 * An empty singleton component, which PModLoader adds to the PMod object.
 */
namespace PMod
{
    public class EventBus : SingletonMonoBehaviour<EventBus>
    {
    }
}
