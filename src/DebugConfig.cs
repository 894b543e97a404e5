namespace PMod.Debug
{
    public static class DebugConfig
    {
        public static Settings settings = new Settings();

        public class Settings
        {
            // Off until code sets it
            public bool drawSimulationHitEvents;
        }
    }
}
