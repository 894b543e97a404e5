using System;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;
using PMod;
using PMod.Simulation;
using PMod.Simulation.MonoData;

/// <summary>
/// The host's part: lays a small game world in the stand-ins and in a 2 MiB simulation block, as
/// the game would, then starts the mod once.
/// </summary>
public static class ExampleWorld
{
    // Offsets that GeometryViewer and SimulationInput name themselves
    public const long NAME_RECORDS = 567432, BOUNDARY_RECORDS = 1499120, BOUNDARY_COUNT = 1511408, INPUT_POINTER = 1655272;
    public const long INPUT_BLOCK = 0x1C0000;
    public const int MODULE_BYTES = 2 << 20, MISSION = 3, NUM_INTERNAL_POINTS = 3;

    public static IntPtr module;
    public static GlobalWork work;
    public static MeshCollider floor;

    // Bounding box corners in the order GeometryViewer nudges them: x, y and z signs of each
    private static readonly int[] CORNER_SIGNS = { -1, -1, -1, -1, 1, -1, 1, -1, -1, 1, 1, -1, 1, -1, 1, 1, 1, 1, -1, -1, 1, -1, 1, 1 };

    public static void Start() {
        if (module != IntPtr.Zero)
            return;
        module = Marshal.AllocHGlobal(MODULE_BYTES);
        Marshal.Copy(new byte[MODULE_BYTES], 0, module, MODULE_BYTES);

        work = GlobalWork.Instance = new GlobalWork { katamariPosition = new Vector3(0, 1, 0), playMission = MISSION };
        work.katamariDiameter[0] = 40;
        work.player[0] = new GlobalWork.Player { katamari = Body("katamari", work.katamariPosition), objOuji = Body("prince", new Vector3(0, 1, -1)) };

        // Unattached in range, attached in range, out of range, and a rotated multi-mesh prop
        AddProp(new Vector3(3, 0, 0), new Vector3(50, 50, 50), 0, 3);
        AddProp(new Vector3(0, 1, 0.3f), new Vector3(20, 20, 20), 1, 2).IsAttachedToKatamari = true;
        AddProp(new Vector3(30, 0, 0), new Vector3(50, 50, 50), 0, 3);
        AttachableProp multiMesh = AddProp(new Vector3(-3, 0, 0), new Vector3(100, 25, 25), 2, 2);
        multiMesh.isMultiMesh = true;
        multiMesh.monoRotation = new Quaternion[] { Quaternion.Euler(0, 90, 0) };
        WriteMonoData(3);

        // Records up to the internal count are kept; after them record 6's zero selector ends the list
        for (int i = 0; i < 8; ++i) {
            long record = BOUNDARY_RECORDS + 96 * i;
            Vector3 end = BoundaryPoint(i) * 100;
            Lay(record, end.x, end.y, end.z);
            Lay(record + 80, new byte[] { (byte)(i > NUM_INTERNAL_POINTS && i != 6 ? 1 : 0) });
            Lay(record + 93, new byte[] { (byte)(i == 2 || i == 5 ? 1 : 0) });
        }
        Lay(BOUNDARY_COUNT, BitConverter.GetBytes((short)NUM_INTERNAL_POINTS));
        // Ray 2 touches the floor; ray 5 is a vault point against a wall
        long player = SimulationValues.PLAYERS_0x3BD0.offset;
        Lay(player + SimulationValues.PLAYER_0x3BD0_FIELDS["numFloorContacts"].offset, BitConverter.GetBytes((short)1));
        Lay(player + SimulationValues.PLAYER_0x3BD0_FIELDS["contactRayIndices"].offset, new byte[] { 2 });

        // A floor quad in range, and a triangle under the attached prop
        floor = new GameObject("floor").AddComponent<MeshCollider>();
        floor.transform.position = new Vector3(2, 0, 2);
        floor.sharedMesh = new Mesh { vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 0, 1), new Vector3(0, 0, 1) },
            triangles = new[] { 0, 1, 2, 0, 2, 3 } };
        var attachedMesh = new GameObject("attached mesh").AddComponent<MeshCollider>();
        attachedMesh.transform.parent = work.listProp[1].transform;
        attachedMesh.transform.position = work.listProp[1].transform.position;
        attachedMesh.sharedMesh = new Mesh { vertices = new[] { new Vector3(0, 0, 0), new Vector3(0.1f, 0, 0), new Vector3(0, 0.1f, 0) }, triangles = new[] { 0, 1, 2 } };

        CollisionHelper.hitDataCache.Add(new CollisionHelper.HitData { includeObjects = 0, callType = 0,
            point0 = new Vector3(1, 0, 1), point1 = new Vector3(1, 1, 1), contactPt = new Vector3(1, 0.5f, 1) });
        CollisionHelper.hitDataCache.Add(new CollisionHelper.HitData { includeObjects = 1, callType = 1,
            point0 = new Vector3(-1, 0, 1), point1 = new Vector3(-1, 1, 1) });

        Lay(SimulationValues.GAMETIME_MS.offset, BitConverter.GetBytes(123456));
        Lay(INPUT_POINTER, BitConverter.GetBytes((long)(module + (nint)INPUT_BLOCK)));
        Lay(INPUT_BLOCK, new byte[] { 0, 0, 0, 0, unchecked((byte)-100), 0, 50 });

        PModLoader.Load(module);
    }

    public static Vector3 BoundaryPoint(int i) {
        return new Vector3(0.05f * i, 0.8f, 0.1f);
    }

    // Vault point i of a name record, in the mono data file's units
    public static Vector3 VaultPoint(int monoNameIdx, int i) {
        return new Vector3(10 * i, -50, 10 * monoNameIdx);
    }

    public static void MoveKatamari(Vector3 by) {
        work.katamariPosition += by;
        work.player[0].katamari.transform.position += by;
    }

    public static void Lay(long offset, params float[] values) {
        for (int i = 0; i < values.Length; ++i)
            Lay(offset + 4 * i, BitConverter.GetBytes(values[i]));
    }

    public static void Lay(long offset, byte[] bytes) {
        Marshal.Copy(bytes, 0, module + (nint)offset, bytes.Length);
    }

    private static GameObject Body(string name, Vector3 position) {
        var body = new GameObject(name);
        body.transform.position = position;
        body.AddComponent<UnityEngine.Renderer>();
        return body;
    }

    // The list index is the control index, as GeometryViewer relies on
    private static AttachableProp AddProp(Vector3 position, Vector3 half, ushort monoNameIdx, int numVaultPoints) {
        int index = work.listProp.Count;
        var prop = new GameObject("prop " + index).AddComponent<AttachableProp>();
        prop.transform.position = position;
        prop.monoControlIndex = index;
        prop.u16MonoNameIdx = monoNameIdx;
        prop.f32Radius = 30;
        work.listProp.Add(prop);

        long box = SimulationValues.CONTROL_PROPS_0XBD0.offset + 0xBD0 * index + SimulationValues.CONTROL_PROP_0xBD0_FIELDS["boundingBox"].offset;
        for (int i = 0; i < 8; ++i)
            Lay(box + 16 * i, CORNER_SIGNS[3 * i] * half.x, CORNER_SIGNS[3 * i + 1] * half.y, CORNER_SIGNS[3 * i + 2] * half.z);
        Lay(NAME_RECORDS + 48 * monoNameIdx + SimulationValues.NAME_PROPS_0x30_FIELDS["numVaultPoints"].offset, new byte[] { (byte)numVaultPoints });
        return prop;
    }

    private static void WriteMonoData(int numNames) {
        MonoDataParser.directory = Directory.CreateTempSubdirectory("monodata").FullName;
        using var file = new BinaryWriter(File.Create(Path.Combine(MonoDataParser.directory, MISSION + ".bin")));
        for (int n = 0; n < numNames; ++n) {
            for (int i = 0; i < 8; ++i) {
                Vector3 point = VaultPoint(n, i);
                file.Write(point.x);
                file.Write(point.y);
                file.Write(point.z);
            }
        }
    }
}
