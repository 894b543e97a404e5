namespace PMod.Simulation
{
    /// <summary>
    /// A span of the simulation module's memory: bytes bytes at offset from its base.
    /// </summary>
    public struct SimulationValue
    {
        public long offset;
        public int bytes;

        public SimulationValue AddOffset(long by) {
            return new SimulationValue { offset = offset + by, bytes = bytes };
        }
    }
}
