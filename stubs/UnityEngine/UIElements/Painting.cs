// Stand-in for Unity's UI Toolkit: generateVisualContent's context, with a Painter2D and mesh
// writer that only record what is drawn.
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public struct Vertex
    {
        public const float nearZ = 0f;
        public Vector3 position;
        public Color32 tint;
    }

    public class MeshWriteData
    {
        internal readonly Vertex[] Vertices;
        internal readonly ushort[] Indices;
        private int m_NextVertex, m_NextIndex;

        internal MeshWriteData(int vertexCount, int indexCount)
        {
            Vertices = new Vertex[vertexCount];
            Indices = new ushort[indexCount];
        }

        public void SetNextVertex(Vertex vertex) => Vertices[m_NextVertex++] = vertex;
        public void SetNextIndex(ushort index) => Indices[m_NextIndex++] = index;
    }

    public class Painter2D
    {
        // One recorded Stroke or Fill: its colour, line width and the points of the path.
        internal readonly struct Drawn
        {
            internal readonly bool Fill;
            internal readonly Color Color;
            internal readonly float Width;
            internal readonly Vector2[] Points;
            internal Drawn(bool fill, Color color, float width, Vector2[] points) { Fill = fill; Color = color; Width = width; Points = points; }
        }

        private readonly List<Vector2> m_Path = new();
        internal readonly List<Drawn> Recorded = new();

        public Color strokeColor { get; set; } = Color.black;
        public Color fillColor { get; set; } = Color.white;
        public float lineWidth { get; set; } = 1f;

        public void BeginPath() => m_Path.Clear();
        /// <summary>
        /// A MoveTo is kept as just another point, so a path with several subpaths is recorded as
        /// one joined polyline; in Unity MoveTo starts a new subpath with no line to it.
        /// </summary>
        public void MoveTo(Vector2 pos) => m_Path.Add(pos);
        public void LineTo(Vector2 pos) => m_Path.Add(pos);

        public void ClosePath()
        {
            if (m_Path.Count > 0) m_Path.Add(m_Path[0]);
        }

        public void Stroke() => Recorded.Add(new Drawn(false, strokeColor, lineWidth, m_Path.ToArray()));
        public void Fill() => Recorded.Add(new Drawn(true, fillColor, 0f, m_Path.ToArray()));
    }

    public class MeshGenerationContext
    {
        internal readonly List<MeshWriteData> Meshes = new();

        internal MeshGenerationContext(VisualElement element) { visualElement = element; }

        public VisualElement visualElement { get; }
        public Painter2D painter2D { get; } = new();

        public MeshWriteData Allocate(int vertexCount, int indexCount)
        {
            var mesh = new MeshWriteData(vertexCount, indexCount);
            Meshes.Add(mesh);
            return mesh;
        }
    }
}
