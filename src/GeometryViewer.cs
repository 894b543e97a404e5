using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PMod.Gameplay;
using PMod.Renderer;
using PMod.Recording;
using PMod.Debug;
using PMod.Simulation.MonoData;

/*
Draws: 
Unattached Prop Bounding Boxes
Attached Prop Bounding Boxes
Unattached Prop Collision Points
Katamari Roll Volume
Katamari Motion Direction
*/
namespace PMod.Simulation
{
    /// <summary>
    /// Each draw mode registers a compute callback with GLRenderer in the constructor. A callback
    /// returns null while its toggle is off; otherwise it refills and returns a map owned by this
    /// instance.
    /// </summary>
    public class GeometryViewer : SingletonMonoBehaviour<GeometryViewer>
    {
        private const int NUM_BOX_VERTICES = 8;
        private const float PROP_GEOMETRY_DRAW_DISTANCE = 25f;
        private readonly Color UNATTACHED_OBJ_BBOX_COLOR = Color.cyan;
        private readonly Color ATTACHED_OBJ_BBOX_COLOR = Color.magenta;
        private readonly Color BOTTOM_KAT_RAY_COLOR = Color.black;
        private readonly Color INTERNAL_KAT_RAY_COLOR = Color.red;
        private readonly Color PROP_KAT_RAY_COLOR = Color.blue;
        private readonly Color FLOOR_KAT_RAY_COLOR = Color.green;
        private readonly Color COLLISION_MESH_COLOR = Color.green;
        private readonly Color PROP_VAULT_POINT_COLOR = Color.green;
        private readonly Color KAT_FACING_COLOR = Color.green;
        private readonly Color KAT_VELOCITY_COLOR = Color.red;

        /// <summary>
        /// These are captured once, when the type is initialized. The singletons must already exist
        /// by then, and later changes to their Instance values are not seen here.
        /// </summary>
        private static GlobalWork gWork = GlobalWork.Instance;
        private static SimulationMemory simulationMemory = SimulationMemory.Instance;
        private static EventBus eventBus = EventBus.Instance;
        private static PModGameplay gameplay = PModGameplay.Instance;
        private static GLRenderer glRenderer = GLRenderer.Instance;
        private static WorldTextRenderer textRenderer = WorldTextRenderer.Instance;

        /// <summary>
        /// Bounding box corners are divided by 100 before this is added, so each axis is shifted by
        /// 0.0001 in the divided units.
        /// </summary>
        private const float NUDGE_MAG = 0.0001f;

        // Nudge signs when parsing bounding boxes as they are inside the prop's bounding box
        // Use a single scale factor to achieve this rather than have individual nudges
        // because minor differences in how we and the game compute combined bounding boxes
        // would otherwise cause Z-fighting.
        // The following points are -z, the rest are +z. Z is the front.
        // 0: Bottom back left
        // 1: Top back left
        // 2: Bottom back right
        // 3: Top back right
        // 4: Top front right
        // 5: Bottom front right
        // 6: Bottom front left
        // 7: Top front left
        // An important note about our targeted eventual reverse Z space is that smaller Z values are 
        // actually farther out, and most importantly, are imprecise.
        // To help counteract artifacts from this, let the bottom ones have -z and top ones have +z.
        // ie; [[-x, -y, -z], [-x, y, -z]]
        private readonly int[][] NUDGE_SIGNS = new int[][] {
            new int[] {-1, -1, -1},
            new int[] {-1, 1, -1},
            new int[] {1, -1, -1},
            new int[] {1, 1, -1},
            new int[] {1, -1, 1},
            new int[] {1, 1, 1},
            new int[] {-1, -1, 1},
            new int[] {-1, 1, 1}
        };
        private readonly int[] TRIANGLE_BOX_VERTICES = new int[] {
            0, 1, 1, 2, 2, 0, 2, 1, 1, 3, 3, 2, 3, 2, 2, 3, 4, 3, 4, 5, 5, 6, 6, 4, 6, 5, 5, 7, 7, 6, 7, 6, 6,
            0, 0, 7, 0, 7, 7, 1, 1, 0, 1, 7, 7, 3, 3, 1, 3, 7, 7, 5, 5, 3, 5, 3, 3, 4, 4, 5, 4, 2, 2, 6, 6, 4,
            6, 0, 0, 2, 2, 6
        };
        /// <summary>
        /// Consecutive entries are pairs of corner indices, one pair per segment. The 28 entries
        /// give 14 segments over the 8 corners numbered above.
        /// </summary>
        private readonly int[] MINIMAL_BOX_VERTICES = new int[] {
            0, 1, 1, 3, 3, 2, 2, 0,
            0, 6, 6, 4, 4, 2,
            1, 7, 7, 6,
            6, 0, 3, 5, 5, 7, 4, 5
        };

        private int[] meshTriangulationIndices = new int[] {
            0, 1, 2, 1, 2, 3, 2, 3, 4, 0, 2, 4, 3, 4, 5, 4, 5, 6, 5, 6, 7, 6, 7, 8, 4, 6, 8,
            0, 4, 8, 7, 8, 9, 8, 9, 10, 9, 10, 11, 0, 1, 11, 0, 10, 11, 1, 3, 12, 3, 12, 13,
            3, 5, 13, 12, 13, 14, 5, 13, 14, 7, 14, 15, 7, 9, 15, 14, 15, 16, 12, 14, 16,
            9, 15, 16, 9, 11, 16, 11, 16, 17, 12, 16, 17, 1, 12, 17
        };

        private bool shouldDrawUnattachedBbox = false;
        private bool shouldDrawAttachedBbox = false;
        private GLRenderer.VertexMap propBboxVertexMap;

        private bool shouldDrawKatBoundary = false;
        private GLRenderer.VertexMap katBoundaryVertexMap;

        private bool shouldDrawCollisionMesh = false;
        private GLRenderer.VertexMap collisionMeshVertexMap;

        private bool shouldDrawPropVaultPoints = false;
        private GLRenderer.VertexMap propVaultPointVertexMap;

        private bool shouldDrawKatMotionVectors = false;
        private GLRenderer.VertexMap katMotionVectorVertexMap;

        private bool shouldDrawKatMeshLabels = false;
        private List<WorldText> meshLabels = new List<WorldText>();

        // A cache for the current frame hit data
        private GLRenderer.VertexMap hitVertexMap = new GLRenderer.VertexMap(new Dictionary<Color, List<Vector3>>
        {
            {Color.cyan, new List<Vector3>() }
        });
        private GLRenderer.VertexMap contactWallNormalVertexMap = new GLRenderer.VertexMap(new Dictionary<Color, List<Vector3>>
        {
            {Color.magenta, new List<Vector3>() }
        });

        // Constructor to enable easier debugging
        public GeometryViewer() : base()
        {
            katBoundaryVertexMap = new GLRenderer.VertexMap(new Dictionary<Color, List<Vector3>>
            {
                {INTERNAL_KAT_RAY_COLOR, new List<Vector3>()},
                {PROP_KAT_RAY_COLOR, new List<Vector3>()},
                {BOTTOM_KAT_RAY_COLOR, new List<Vector3>()}
            });
            glRenderer.AddSource(ComputeKatBoundaryVertexMap);

            propBboxVertexMap = new GLRenderer.VertexMap(new Dictionary<Color, List<Vector3>>
            {
                {UNATTACHED_OBJ_BBOX_COLOR, new List<Vector3>()},
                {ATTACHED_OBJ_BBOX_COLOR, new List<Vector3>()}
            });
            glRenderer.AddSource(ComputePropBboxVertexMap);

            collisionMeshVertexMap = new GLRenderer.VertexMap(new Dictionary<Color, List<Vector3>>
            {
                {COLLISION_MESH_COLOR, new List<Vector3>() }
            });
            glRenderer.AddSource(ComputeCollisionMeshVertexMap);

            propVaultPointVertexMap = new GLRenderer.VertexMap(new Dictionary<Color, List<Vector3>>
            {
                {PROP_VAULT_POINT_COLOR, new List<Vector3>() }
            });
            glRenderer.AddSource(ComputePropVaultPoints);

            katMotionVectorVertexMap = new GLRenderer.VertexMap(new Dictionary<Color, List<Vector3>>
            {
                {KAT_FACING_COLOR, new List<Vector3>(new Vector3[2]) },
                {KAT_VELOCITY_COLOR, new List<Vector3>(new Vector3[2]) }
            });
            glRenderer.AddSource(ComputeKatMotionVectorPoints);
            glRenderer.AddSource(ComputeHitsVertexMap);

            textRenderer.AddSource(LabelKatamariMeshBoundaryPoints);
        }

        // Returns if the prop simulation has constructed positions to write
        public bool IsDqableGeometryDrawn() {
            // Mesh labels are not part of this check.
            return shouldDrawUnattachedBbox || shouldDrawAttachedBbox || shouldDrawCollisionMesh
                || shouldDrawKatBoundary || shouldDrawPropVaultPoints || shouldDrawKatMotionVectors;
        }

        public void ToggleDrawUnattachedBbox() {
            shouldDrawUnattachedBbox = !shouldDrawUnattachedBbox;
            glRenderer.ForceRerender();
        }

        public void ToggleDrawAttachedBbox() {
            shouldDrawAttachedBbox = !shouldDrawAttachedBbox;
            glRenderer.ForceRerender();
        }

        public void ToggleDrawKatamariMesh() {
            shouldDrawKatBoundary = !shouldDrawKatBoundary;
            // While the boundary rays are drawn the player is set to 0,0, and turning them off
            // restores 1,1. ToggleDrawKatMotionVectors also sets player visibility, so whichever
            // toggle ran last decides it, whatever the other flag holds.
            gameplay.SetPlayerVisibility(shouldDrawKatBoundary ? 0 : 1, shouldDrawKatBoundary ? 0 : 1);
            glRenderer.ForceRerender();
        }

        public void ToggleDrawCollisionMesh() {
            shouldDrawCollisionMesh = !shouldDrawCollisionMesh;
            glRenderer.ForceRerender();
        }

        public void ToggleDrawPropVaultPoints() {
            shouldDrawPropVaultPoints = !shouldDrawPropVaultPoints;
            glRenderer.ForceRerender();
        }

        public void ToggleDrawKatMotionVectors() {
            shouldDrawKatMotionVectors = !shouldDrawKatMotionVectors;
            // The turn gauge follows this flag, so it turns off together with the vectors.
            gameplay.showTurnGauge = shouldDrawKatMotionVectors;
            // If these vectors are shown, set the katamari mesh to be drawn translucent too
            gameplay.SetPlayerVisibility(shouldDrawKatMotionVectors ? 0 : 1, shouldDrawKatMotionVectors ? 1 : 1);
            glRenderer.ForceRerender();
        }

        public void ToggleDrawKatMeshLabels() {
            shouldDrawKatMeshLabels = !shouldDrawKatMeshLabels;
            glRenderer.ForceRerender();
        }

        // Reads the bounding box from the simulation at the given mono control index
        private Vector3[] ReadBoundingBox(int monoCtrlIndex) {
            // The bounding box is an array of floats in x,y,z 
            long baseController = SimulationValues.CONTROL_PROPS_0XBD0.offset + SimulationValues.CONTROL_PROPS_0XBD0.bytes * monoCtrlIndex;
            // Control records are 3024 bytes apart, so index 2 starts 6048 bytes past
            // CONTROL_PROPS_0XBD0.
            SimulationValue boundingBox = SimulationValues.CONTROL_PROP_0xBD0_FIELDS["boundingBox"];
            // ResetCornerBbox writes (-inf, inf) for x, y/z respectively so those max and min out
            byte[] readBbox = simulationMemory.Read(boundingBox.AddOffset(baseController));
            var unitCornerBoxVertices = new Vector3[NUM_BOX_VERTICES];
            // Nudge the bounding box to prevent z fighting
            for (int i = 0; i < NUM_BOX_VERTICES; ++i) {
                int[] nudgeSigns = NUDGE_SIGNS[i];
                // Corner i takes 16 bytes, with x, y and z floats at +0, +4 and +8; the last 4
                // bytes are not read. Each value is divided by 100, so a raw x of 250 becomes 2.5,
                // and then the corner's sign nudge is added. Corner 0 moves by -0.0001 on every
                // axis.
                unitCornerBoxVertices[i] = new Vector3(
                    nudgeSigns[0] * NUDGE_MAG + BitConverter.ToSingle(readBbox, i * 16) / 100,
                    nudgeSigns[1] * NUDGE_MAG + BitConverter.ToSingle(readBbox, i * 16 + 4) / 100,
                    nudgeSigns[2] * NUDGE_MAG + BitConverter.ToSingle(readBbox, i * 16 + 8) / 100
                );
            }

            return unitCornerBoxVertices;
        }

        /// <summary>
        /// Indexes listProp by the control index, so callers rely on a prop's position in listProp
        /// matching its monoControlIndex. For multi-mesh props the first mono rotation is
        /// multiplied on the right, so it acts on points before the local-to-world transform.
        /// </summary>
        private Matrix4x4 GetPropMatrix(int monoCtrlIndex) {
            // Read prop transform data from the global work
            var prop = gWork.listProp[monoCtrlIndex];
            // This seems to be the geometry map in-game to world map matrix transform,
            // so just reuse it.
            Matrix4x4 matrix = prop.gameObject.transform.localToWorldMatrix;
            // Multi-mesh props have an additional rotation for properly oriented bottom surfaces
            if (prop.isMultiMesh)
                matrix *= Matrix4x4.Rotate(prop.monoRotation[0]);
            return matrix;
        }

        /// <summary>
        /// Returns the transformed points of the given prop mono control bounding corner vertex data
        /// at the given prop index.
        /// </summary>
        private Vector3[] GetBoundingBoxVertices(int[] vertexIndices, int monoCtrlIndex) {
            // The 8 corners are transformed once and then expanded by the index list, so shared
            // corners are not recomputed. The result has vertexIndices.Length points, for example
            // 28 for MINIMAL_BOX_VERTICES.
            var unitCornerBoxVertices = ReadBoundingBox(monoCtrlIndex);
            // Read prop transform data from the global work
            var matrix = GetPropMatrix(monoCtrlIndex);
            // Transform the bounding corners
            for (int i = 0; i < unitCornerBoxVertices.Length; ++i) {
                unitCornerBoxVertices[i] = matrix.MultiplyPoint(unitCornerBoxVertices[i]);
            }

            var boxVertices = new Vector3[vertexIndices.Length];
            for (int i = 0; i < boxVertices.Length; ++i) {
                boxVertices[i] = unitCornerBoxVertices[vertexIndices[i]];
            }
            return boxVertices;
        }

        /// <summary>
        /// Checks that a prop is not null, the control index exists, the prop is displayed,
        /// and katamari distance conditions are satisfied to allow per-prop geometry to be drawn.
        /// </summary>
        private bool CanDrawPropGeometry(AttachableProp prop) {
            // The null and index checks come first, so the short circuit never reaches a null
            // prop's transform. The distance is scaled by 100 and compared with 25 diameters. With
            // katamariDiameter[0] at 10 the limit is 250, so a prop 2.4 units away passes and one
            // 2.5 away does not.
            return prop != null && prop.monoControlIndex >= 0
                && Vector3.Magnitude(gWork.katamariPosition - prop.transform.position) * 100f
                < PROP_GEOMETRY_DRAW_DISTANCE * gWork.katamariDiameter[0] && prop.isDisp;
        }

        private GLRenderer.VertexMap ComputePropBboxVertexMap() {
            if (!shouldDrawUnattachedBbox && !shouldDrawAttachedBbox)
                return null;

            // Cleared on each call, so boxes from props that left range or were toggled off do not
            // carry over.
            propBboxVertexMap.Clear();
            // Read a list of game props
            // The game only supplies object when it is spawned and on its page...not pooled
            // Do not pick up objects that are shown that are not spawned and don't have a mono control index
            foreach (AttachableProp prop in gWork.listProp) {
                if (!CanDrawPropGeometry(prop))
                    continue;

                // Start drawing a bounding box here
                bool shouldDrawProp = prop.IsAttachedToKatamari ? shouldDrawAttachedBbox : shouldDrawUnattachedBbox;
                if (!shouldDrawProp)
                    continue;

                Vector3[] boxVertices = GetBoundingBoxVertices(MINIMAL_BOX_VERTICES, prop.monoControlIndex);

                // Use a different color depending on whether the object is attached in some form
                var color = prop.IsAttachedToKatamari ? ATTACHED_OBJ_BBOX_COLOR : UNATTACHED_OBJ_BBOX_COLOR;
                propBboxVertexMap.AddSegments(color, boxVertices);
            }
            return propBboxVertexMap;
        }

        /// <summary>
        /// The count is read as a signed 16-bit value.
        /// </summary>
        public int GetNumInternalKatamariBoundaryPoints() {
            // How many boundary points occur in the internal katamari call
            return BitConverter.ToInt16(simulationMemory.Read(new SimulationValue { offset = 1511408L, bytes = 2 }), 0);
        }

        private struct KatBdryPoint {
            public Vector3 endpoint;
            public bool isVaultPoint;
            public bool isFloorContact;
            public bool isWallContact;
        }

        // Reads the boundary points of the katamari along with their contact states
        private KatBdryPoint[] GetKatamariBoundaryPoints(int numInternalPoints) {
            // Boundary records are 96 bytes apart, and at most 63 are read.
            SimulationValue katBdryPoints = new SimulationValue { offset = 1499120L, bytes = 96 };
            var bdryPoints = new List<KatBdryPoint>();
            // how many floor contacts there are
            int numFloorContacts = BitConverter.ToInt16(simulationMemory.ReadPlayer0x3bd0Field("numFloorContacts"), 0);
            // Only the first numFloorContacts bytes are ray indices in use. A repeated index among
            // them makes ToDictionary throw. A count larger than the field takes every byte, and a
            // negative one takes none.
            var floorContactLookup = simulationMemory.ReadPlayer0x3bd0Field("contactRayIndices").Take(numFloorContacts)
                .ToDictionary((byte b) => (int)b, (byte b) => true);
            for (int i = 0; i < 63; ++i) {
                // Records up to index numInternalPoints are always kept. After that, the first
                // record whose 8 bytes at offset 80 are zero ends the list. With 10 internal
                // points, records 0 to 10 are always returned.
                byte[] bdryPointRecord = simulationMemory.Read(katBdryPoints.AddOffset(i * katBdryPoints.bytes));
                // ifc state selector == 0 marks the end of triangles
                if (i >= numInternalPoints + 1 && BitConverter.ToInt64(bdryPointRecord, 80) == 0)
                    break;

                Vector3 endpoint = new Vector3(
                    BitConverter.ToSingle(bdryPointRecord, 0) / 100, // x
                    BitConverter.ToSingle(bdryPointRecord, 4) / 100, // y
                    BitConverter.ToSingle(bdryPointRecord, 8) / 100 // z
                );

                // Any nonzero byte at offset 93 counts as a vault point. A vault point not in the
                // floor lookup is reported as a wall contact.
                bool isVaultPointContact = BitConverter.ToBoolean(bdryPointRecord, 93);
                bdryPoints.Add(new KatBdryPoint
                {
                    endpoint = endpoint,
                    isVaultPoint = isVaultPointContact,
                    isFloorContact = floorContactLookup.ContainsKey(i),
                    isWallContact = isVaultPointContact && !floorContactLookup.ContainsKey(i)
                });
            }

            return bdryPoints.ToArray();
        }

        private GLRenderer.VertexMap ComputeKatBoundaryVertexMap() {
            if (!shouldDrawKatBoundary)
                return null;

            katBoundaryVertexMap.Clear();
            // Read once and passed down, so the terminator rule and the coloring below use the
            // same count.
            int numInternalPoints = GetNumInternalKatamariBoundaryPoints();
            var center = gWork.katamariPosition;
            var bdryPoints = GetKatamariBoundaryPoints(numInternalPoints);
            for (int i = 0; i < bdryPoints.Length; ++i) {
                // Vault points take priority. Otherwise index 0 is black, 1 to numInternalPoints
                // are red, and later records are blue.
                var color = bdryPoints[i].isVaultPoint ? FLOOR_KAT_RAY_COLOR : // any vault point is regarded as floor contact
                    (i == 0 ? BOTTOM_KAT_RAY_COLOR
                    : (i <= numInternalPoints ? INTERNAL_KAT_RAY_COLOR : PROP_KAT_RAY_COLOR));
                katBoundaryVertexMap.AddSegment(color, center, bdryPoints[i].endpoint);
            }
            return katBoundaryVertexMap;
        }

        // Labels each katamari boundary point with its index
        private List<WorldText> LabelKatamariMeshBoundaryPoints() {
            // Cleared before the toggle check, so turning labels off also drops the previous
            // labels.
            meshLabels.Clear();
            if (!shouldDrawKatMeshLabels)
                return meshLabels;

            var bdryPoints = GetKatamariBoundaryPoints(GetNumInternalKatamariBoundaryPoints());
            for (int i = 0; i < bdryPoints.Length; ++i) {
                meshLabels.Add(new WorldText
                {
                    text = i.ToString(),
                    worldPosition = bdryPoints[i].endpoint
                });
            }
            return meshLabels;
        }

        private GLRenderer.VertexMap ComputeHitsVertexMap() {
            if (!DebugConfig.settings.drawSimulationHitEvents)
                return null;

            hitVertexMap.Clear();
            var cache = CollisionHelper.GetHitDataCache();
            foreach (var hitData in cache) {
                // Color.clear has zero alpha, so a hit that neither branch gives a color is skipped.
                Color color = Color.clear;
                if (hitData.includeObjects == 0 || hitData.callType == 0)
                    color = COLLISION_MESH_COLOR;
                else if (hitData.callType == 1)
                    color = Color.blue;
                if (color.a > 0) {
                    hitVertexMap.AddSegment(color, hitData.point0, hitData.point1);
                    // Draw the contact point if there is a data
                    if (hitData.contactPt != null)
                        hitVertexMap.AddCube(Color.cyan, hitData.contactPt.Value, 0.01f);
                }
            }
            return hitVertexMap;
        }

        private GLRenderer.VertexMap ComputeCollisionMeshVertexMap() {
            if (!shouldDrawCollisionMesh)
                return null;

            collisionMeshVertexMap.Clear();
            // Scans the scene's active colliders on every call while this mode is on.
            Collider[] colliders = GameObject.FindObjectsOfType<Collider>();
            foreach (Collider collider in colliders) {
                // The collision mesh is a mesh collider
                if (collider is MeshCollider) {
                    MeshCollider meshCollider = collider as MeshCollider;
                    if (meshCollider.sharedMesh == null)
                        continue;
                    // Exclude colliders that are in the attached to katamari hierarchy
                    AttachableProp prop = meshCollider.transform.GetComponentInParent<AttachableProp>();
                    if (prop != null && prop.IsAttachedToKatamari)
                        continue;
                    // Distance is measured from the collider's transform origin, not its bounds,
                    // using the same 25-diameter limit as props.
                    float distanceToKat = (meshCollider.transform.position - gWork.katamariPosition).magnitude * 100f;
                    if (distanceToKat > PROP_GEOMETRY_DRAW_DISTANCE * gWork.katamariDiameter[0])
                        continue;

                    // These Mesh properties return array copies, so each is read only once per
                    // mesh.
                    int[] triangles = meshCollider.sharedMesh.triangles;
                    Vector3[] vertexPositions = meshCollider.sharedMesh.vertices;
                    var worldVertexPositions = new Vector3[vertexPositions.Length];
                    if (triangles == null || vertexPositions == null)
                        continue;

                    // Vertices are transformed once. Each triangle then adds three segments, so an
                    // edge shared by two triangles is drawn twice; a 12-triangle box yields 36
                    // segments.
                    for (int i = 0; i < vertexPositions.Length; ++i)
                        worldVertexPositions[i] = meshCollider.transform.TransformPoint(vertexPositions[i]);
                    for (int i = 0; i < triangles.Length; i += 3) {
                        Vector3 pt0 = worldVertexPositions[triangles[i]];
                        Vector3 pt1 = worldVertexPositions[triangles[i + 1]];
                        Vector3 pt2 = worldVertexPositions[triangles[i + 2]];
                        collisionMeshVertexMap.AddSegment(COLLISION_MESH_COLOR, pt0, pt1);
                        collisionMeshVertexMap.AddSegment(COLLISION_MESH_COLOR, pt1, pt2);
                        collisionMeshVertexMap.AddSegment(COLLISION_MESH_COLOR, pt2, pt0);
                    }
                }
            }
            return collisionMeshVertexMap;
        }

        private GLRenderer.VertexMap ComputeContactWallNormal() {
            return null;
        }

        /// <summary>
        /// Name records are 48 bytes apart, so index 2 reads at 567432 + 96 plus the field's own
        /// offset. Only the first byte is used, which caps the count at 255.
        /// </summary>
        public int GetNumPropVaultPoints(int monoNameIndex) {
            // seek to the mono name index * 48
            SimulationValue numVaultPoints = SimulationValues.NAME_PROPS_0x30_FIELDS["numVaultPoints"]
                .AddOffset(567432 + 48 * monoNameIndex);
            return simulationMemory.Read(numVaultPoints)[0];
        }

        private GLRenderer.VertexMap ComputePropVaultPoints() {
            if (!shouldDrawPropVaultPoints)
                return null;

            propVaultPointVertexMap.Clear();

            // For each viable prop...
            foreach (AttachableProp prop in gWork.listProp) {
                if (!CanDrawPropGeometry(prop))
                    continue;

                // In game the red bouncy overlay does not seem to count any possibly invalid vault points
                // If part of it is in geometry
                if (prop.IsAttachedToKatamari)
                    continue;

                // Otherwise, read the number of valid vault points
                int numValidPoints = GetNumPropVaultPoints(prop.u16MonoNameIdx);
                if (numValidPoints == 0 || numValidPoints == 8)
                    continue;

                // Read the prop's geometry collision points
                Vector3[] vaultPoints = MonoDataParser.ParseVaultPoints(gWork.playMission, prop.u16MonoNameIdx, numValidPoints);
                var matrix = GetPropMatrix(prop.monoControlIndex);
                for (int i = 0; i < vaultPoints.Length; ++i) {
                    // Vault points are divided by 100 and then placed with the same matrix used
                    // for the prop's bounding box.
                    Vector3 worldVaultPoint = matrix.MultiplyPoint(vaultPoints[i] / 100);
                    // Cube size is f32Radius / 600, for example 0.05 for a radius of 30.
                    propVaultPointVertexMap.AddCube(PROP_VAULT_POINT_COLOR, worldVaultPoint, prop.f32Radius / 600);
                }
            }
            return propVaultPointVertexMap;
        }

        private GLRenderer.VertexMap ComputeKatMotionVectorPoints() {
            if (!shouldDrawKatMotionVectors)
                return null;

            katMotionVectorVertexMap.Clear();
            var katPosition = gWork.player[0].katamari.transform.position;
            var objOujiPosition = gWork.player[0].objOuji.transform.position;
            // take the horizontal coordinates of the prince at the katamari's height
            var katObjOujiFacing = new Vector3(objOujiPosition.x, katPosition.y, objOujiPosition.z);
            // Points horizontally from the prince toward the katamari, with length diameter / 100,
            // so a 50 cm katamari gives 0.5. If the prince is straight above or below, the
            // difference is zero and so is the vector.
            var katDirection = (katPosition - katObjOujiFacing).normalized * gameplay.CurrentDiameterCm() / 100;

            // Scaled down by 10 and then flattened, so only the horizontal part is drawn.
            var katObservedAngVel = gameplay.CurrentObservedVelocity() / 10;
            // remove the vertical component
            katObservedAngVel = new Vector3(katObservedAngVel.x, 0, katObservedAngVel.z);

            katMotionVectorVertexMap.AddSegment(KAT_FACING_COLOR, katPosition, katPosition + katDirection);
            katMotionVectorVertexMap.AddSegment(KAT_VELOCITY_COLOR, katPosition, katPosition + katObservedAngVel);
            return katMotionVectorVertexMap;
        }
    }
}
