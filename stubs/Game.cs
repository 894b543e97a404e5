// A plain stand-in for the game's classes that the mod reads, which cannot run here: plain data that
// the host fills.
using System.Collections.Generic;
using UnityEngine;

public class GlobalWork
{
    public static GlobalWork Instance;

    public List<AttachableProp> listProp = new List<AttachableProp>();
    public Vector3 katamariPosition;
    public float[] katamariDiameter = new float[2];
    public int playMission;
    public Player[] player = new Player[2];

    public class Player
    {
        public GameObject katamari;
        public GameObject objOuji;
    }
}

public class AttachableProp : MonoBehaviour
{
    public bool isMultiMesh;
    public Quaternion[] monoRotation = new Quaternion[] { Quaternion.identity };
    public int monoControlIndex = -1;
    public ushort u16MonoNameIdx;
    public float f32Radius;
    public bool isDisp = true;
    public bool IsAttachedToKatamari;
}

// The game's cache of this frame's collision hits.
public static class CollisionHelper
{
    public static readonly List<HitData> hitDataCache = new List<HitData>();

    public static List<HitData> GetHitDataCache() => hitDataCache;

    public class HitData
    {
        public int includeObjects;
        public int callType;
        public Vector3 point0;
        public Vector3 point1;
        public Vector3? contactPt;
    }
}
