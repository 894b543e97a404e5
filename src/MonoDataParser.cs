using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace PMod.Simulation.MonoData
{
    /// <summary>
    /// Reads a mission's mono data file, directory/mission.bin: for each mono name index, in index
    /// order, a 96-byte record of 8 vault points of 3 little-endian floats.
    /// </summary>
    public static class MonoDataParser
    {
        private const int VAULT_RECORD_BYTES = 8 * 12;

        public static string directory = "MonoData";
        // Each mission's file is read once
        private static readonly Dictionary<int, byte[]> missionFiles = new Dictionary<int, byte[]>();

        // Returns the first count vault points of the mono name index's record
        public static Vector3[] ParseVaultPoints(int mission, int monoNameIdx, int count) {
            if (!missionFiles.TryGetValue(mission, out byte[] data))
                missionFiles[mission] = data = File.ReadAllBytes(Path.Combine(directory, mission + ".bin"));

            var points = new Vector3[count];
            for (int i = 0; i < count; ++i) {
                int start = monoNameIdx * VAULT_RECORD_BYTES + i * 12;
                points[i] = new Vector3(
                    BitConverter.ToSingle(data, start),
                    BitConverter.ToSingle(data, start + 4),
                    BitConverter.ToSingle(data, start + 8)
                );
            }
            return points;
        }
    }
}
