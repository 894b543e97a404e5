/*
 * Plain data with no behaviour: one player's signed stick axes, stick-click flags and trigger and
 * button flags at a game time.
 */
namespace PMod.Recording
{
    /// <summary>
    /// One player's input at a game time.
    /// </summary>
    public class RecordingInput
    {
        public int gameTime;
        public AnalogInput analog;
        public TriggerInput trigger;
    }

    public class AnalogInput
    {
        public sbyte lsX, lsY, rsX, rsY;
        public bool l3Press, l3, r3Press, r3;
    }

    public class TriggerInput
    {
        public bool l1Press, l1, l2Press, l2, r1Press, r1, r2Press, r2, b;
    }
}
