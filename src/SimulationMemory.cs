/*
 * Copies spans of the simulation module's memory with Marshal.Copy at moduleBase plus an offset,
 * so moduleBase must be set before any call; PModLoader sets it right after adding the component.
 * Player field reads add player 0's record offset to the field's, e.g. numFloorContacts is
 * 0x1B0000 + 0x100 = 0x1B0100, 2 bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace PMod.Simulation
{
    /// <summary>
    /// Reads and writes the simulation module's memory in place, in this process.
    /// </summary>
    public class SimulationMemory : SingletonMonoBehaviour<SimulationMemory>
    {
        public IntPtr moduleBase;

        public byte[] Read(SimulationValue value) {
            byte[] bytes = new byte[value.bytes];
            Marshal.Copy(moduleBase + (nint)value.offset, bytes, 0, value.bytes);
            return bytes;
        }

        /// <summary>
        /// Copies bytes.Length bytes, not value.bytes, so the caller's array sets how far the write
        /// reaches.
        /// </summary>
        public void Write(SimulationValue value, byte[] bytes) {
            Marshal.Copy(bytes, 0, moduleBase + (nint)value.offset, bytes.Length);
        }

        public long AbsoluteAddrToModuleOffset(long address) {
            return address - moduleBase;
        }

        public byte[] ReadPlayer0x3bd0Field(string name) {
            return Read(SimulationValues.PLAYER_0x3BD0_FIELDS[name].AddOffset(SimulationValues.PLAYERS_0x3BD0.offset));
        }
    }
}
