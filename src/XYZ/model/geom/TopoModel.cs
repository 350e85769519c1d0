using System.Drawing;
using OpenTK.Graphics.OpenGL;

namespace XYZ.model.geom
{
    public class TopoModel
    {
        public TopoTriangleStorage triangles = new TopoTriangleStorage();

        /// <summary>
        /// Draws the triangles unlit, each in its material colour, in the current GL context.
        /// </summary>
        public void DrawWithMaterials()
        {
            // Only colour and vertex calls run between Begin and End. Every three vertices make
            // one triangle.
            GL.Begin(PrimitiveType.Triangles);
            foreach (TopoTriangle triangle in triangles)
            {
                // The colour is set before the vertices so that it applies to them. GL keeps it
                // for later drawing as well.
                GL.Color3(triangle.color);
                foreach (TopoVertex vertex in triangle.vertices)
                {
                    GL.Vertex3(vertex.pos.x, vertex.pos.y, vertex.pos.z);
                }
            }
            GL.End();
        }

        /// <summary>
        /// This changes only the stored colours. Nothing is redrawn here.
        /// </summary>
        public void SetColor(Color color)
        {
            foreach (TopoTriangle triangle in triangles)
            {
                triangle.color = color;
            }
        }
    }
}
