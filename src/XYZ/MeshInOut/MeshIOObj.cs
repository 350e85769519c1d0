using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using XYZ.model.geom;

namespace XYZ.MeshInOut
{
    public class MeshIOObj
    {
        /// <summary>
        /// Reads the vertices and faces of an OBJ file into one TopoModel per object ("o"), each
        /// face split into triangles in the diffuse colour ("Kd") of its material (white without
        /// one), and grows the box by every vertex. Returns 0, or 1 when the file or one of its
        /// material files cannot be read or parsed.
        /// </summary>
        public int Load(string filename, List<TopoModel> models, RHBoundingBox box)
        {
            List<TopoVertex> vertices = new List<TopoVertex>();
            Dictionary<string, Color> materials = new Dictionary<string, Color>();
            Color color = Color.White;
            TopoModel model = null;
            try
            {
                foreach (string line in File.ReadAllLines(filename))
                {
                    string[] item = Split(line);
                    switch (item.Length > 1 ? item[0] : "")
                    {
                        case "mtllib":
                            for (int i = 1; i < item.Length; i++)
                            {
                                LoadMaterials(Path.Combine(Path.GetDirectoryName(filename), item[i]), materials);
                            }
                            break;
                        case "usemtl":
                            color = materials.ContainsKey(item[1]) ? materials[item[1]] : Color.White;
                            break;
                        case "o":
                            model = null;
                            break;
                        case "v":
                            TopoVertex vertex = new TopoVertex(new RHVector3(Number(item[1]), Number(item[2]), Number(item[3])));
                            vertices.Add(vertex);
                            box.Add(vertex.pos);
                            break;
                        case "f":
                            if (model == null)
                            {
                                model = new TopoModel();
                                models.Add(model);
                            }
                            // A polygon becomes a fan of triangles around its first vertex.
                            for (int i = 3; i < item.Length; i++)
                            {
                                model.triangles.Add(new TopoTriangle(Vertex(vertices, item[1]), Vertex(vertices, item[i - 1]), Vertex(vertices, item[i]), color));
                            }
                            break;
                    }
                }
            }
            catch (Exception)
            {
                return 1;
            }
            return 0;
        }

        private void LoadMaterials(string filename, Dictionary<string, Color> materials)
        {
            string name = "";
            foreach (string line in File.ReadAllLines(filename))
            {
                string[] item = Split(line);
                if (item.Length > 1 && item[0] == "newmtl")
                {
                    name = item[1];
                }
                else if (item.Length > 3 && item[0] == "Kd")
                {
                    materials[name] = Color.FromArgb((int)(Number(item[1]) * 255), (int)(Number(item[2]) * 255), (int)(Number(item[3]) * 255));
                }
            }
        }

        /// <summary>
        /// A face item is "v", "v/vt", "v//vn" or "v/vt/vn"; v counts from 1, or back from the
        /// last vertex read when negative.
        /// </summary>
        private TopoVertex Vertex(List<TopoVertex> vertices, string item)
        {
            int index = int.Parse(item.Split('/')[0], CultureInfo.InvariantCulture);
            return vertices[index < 0 ? vertices.Count + index : index - 1];
        }

        internal static string[] Split(string line)
        {
            return line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        }

        internal static double Number(string item)
        {
            return double.Parse(item, CultureInfo.InvariantCulture);
        }
    }
}
