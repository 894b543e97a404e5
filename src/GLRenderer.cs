using System;
using System.Collections.Generic;
using UnityEngine;

namespace PMod.Renderer
{
    /// <summary>
    /// Asks its sources for vertex maps every frame and draws the maps it was given as GL lines.
    /// </summary>
    public class GLRenderer : SingletonMonoBehaviour<GLRenderer>
    {
        /// <summary>
        /// Lists of vertices by colour; each two vertices of a list are a segment.
        /// </summary>
        public class VertexMap
        {
            public readonly Dictionary<Color, List<Vector3>> vertices;

            public VertexMap(Dictionary<Color, List<Vector3>> vertices) {
                this.vertices = vertices;
            }

            public void Clear() {
                foreach (var list in vertices.Values)
                    list.Clear();
            }

            public void AddSegment(Color color, Vector3 from, Vector3 to) {
                AddSegments(color, new Vector3[] { from, to });
            }

            public void AddSegments(Color color, Vector3[] pairs) {
                // A colour the map was not made with gets its list when first used
                if (!vertices.TryGetValue(color, out List<Vector3> list))
                    vertices[color] = list = new List<Vector3>();
                list.AddRange(pairs);
            }

            // The 12 edges of an axis-aligned cube with the given edge length
            public void AddCube(Color color, Vector3 center, float size) {
                // An edge joins two corners whose indices differ in one bit
                for (int i = 0; i < 8; ++i)
                    for (int bit = 1; bit < 8; bit <<= 1)
                        if ((i & bit) == 0)
                            AddSegment(color, CubeCorner(center, size / 2, i), CubeCorner(center, size / 2, i | bit));
            }

            // Bits 0, 1 and 2 of the index set the corner's x, y and z sign
            private static Vector3 CubeCorner(Vector3 center, float half, int index) {
                return center + new Vector3((index & 1) == 0 ? -half : half, (index & 2) == 0 ? -half : half,
                    (index & 4) == 0 ? -half : half);
            }
        }

        private readonly List<Func<VertexMap>> sources = new List<Func<VertexMap>>();
        private readonly List<VertexMap> maps = new List<VertexMap>();
        private Material lineMaterial;

        public void AddSource(Func<VertexMap> source) {
            sources.Add(source);
        }

        // Asks every source now rather than at the next frame; a source that is off gives null.
        public void ForceRerender() {
            maps.Clear();
            foreach (var source in sources) {
                var map = source();
                if (map != null)
                    maps.Add(map);
            }
        }

        private void Update() {
            ForceRerender();
        }

        private void OnRenderObject() {
            // GL draws with whatever material was set last, so set a plain coloured one first
            if (lineMaterial == null)
                lineMaterial = new Material(Shader.Find("Hidden/Internal-Colored"));
            lineMaterial.SetPass(0);
            GL.Begin(GL.LINES);
            foreach (var map in maps) {
                foreach (var colorVertices in map.vertices) {
                    GL.Color(colorVertices.Key);
                    foreach (var vertex in colorVertices.Value)
                        GL.Vertex(vertex);
                }
            }
            GL.End();
        }
    }
}
