using UnityEngine;

namespace PMod
{
    /// <summary>
    /// The last instance made of T is its Instance; the engine makes each one through AddComponent.
    /// </summary>
    public class SingletonMonoBehaviour<T> : MonoBehaviour where T : SingletonMonoBehaviour<T>
    {
        public static T Instance { get; private set; }

        public SingletonMonoBehaviour() {
            Instance = (T)this;
        }
    }
}
