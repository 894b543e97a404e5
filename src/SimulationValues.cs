using System.Collections.Generic;

namespace PMod.Simulation
{
    /// <summary>
    /// Where the simulation module keeps what the mod reads. The game's own offsets are not known to
    /// this build: these are laid out inside the module's first 2 MiB, clear of the offsets written
    /// into GeometryViewer and SimulationInput, and the host lays its data where they say.
    /// </summary>
    public static class SimulationValues
    {
        // Prop control records, 0xBD0 bytes apart
        public static readonly SimulationValue CONTROL_PROPS_0XBD0 = new SimulationValue { offset = 0x10000, bytes = 0xBD0 };
        public static readonly Dictionary<string, SimulationValue> CONTROL_PROP_0xBD0_FIELDS = new Dictionary<string, SimulationValue>
        {
            // 8 corners of 16 bytes: x, y, z floats and 4 unused bytes
            {"boundingBox", new SimulationValue { offset = 0x40, bytes = 8 * 16 }}
        };

        // Fields of the 48-byte prop name records
        public static readonly Dictionary<string, SimulationValue> NAME_PROPS_0x30_FIELDS = new Dictionary<string, SimulationValue>
        {
            {"numVaultPoints", new SimulationValue { offset = 0x24, bytes = 1 }}
        };

        public static readonly SimulationValue GAMETIME_MS = new SimulationValue { offset = 0x1A0000, bytes = 4 };

        // Player 0's record; the players' records are 0x3bd0 bytes apart
        public static readonly SimulationValue PLAYERS_0x3BD0 = new SimulationValue { offset = 0x1B0000, bytes = 0x3BD0 };
        public static readonly Dictionary<string, SimulationValue> PLAYER_0x3BD0_FIELDS = new Dictionary<string, SimulationValue>
        {
            {"numFloorContacts", new SimulationValue { offset = 0x100, bytes = 2 }},
            // One byte a boundary ray index
            {"contactRayIndices", new SimulationValue { offset = 0x104, bytes = 16 }}
        };
    }
}
