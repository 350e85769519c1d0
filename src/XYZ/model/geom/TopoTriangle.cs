using System.Drawing;

namespace XYZ.model.geom
{
    public class TopoTriangle
    {
        public TopoVertex[] vertices;
        /// <summary>
        /// The colour of its material.
        /// </summary>
        public Color color;

        public TopoTriangle(TopoVertex v1, TopoVertex v2, TopoVertex v3, Color color)
        {
            vertices = new[] { v1, v2, v3 };
            this.color = color;
        }

        /// <summary>
        /// Equal when made of the same three vertices in the same order, whatever the colour.
        /// </summary>
        public override bool Equals(object obj)
        {
            TopoTriangle other = obj as TopoTriangle;
            return other != null && vertices[0] == other.vertices[0] && vertices[1] == other.vertices[1] && vertices[2] == other.vertices[2];
        }

        public override int GetHashCode()
        {
            return vertices[0].GetHashCode() ^ vertices[1].GetHashCode() ^ vertices[2].GetHashCode();
        }
    }
}
