using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using XYZ.model.geom;

namespace XYZ.MeshInOut
{
    public class MeshIOStl
    {
        /// <summary>
        /// Reads a binary STL, or an ASCII one (starting with "solid"), into the model's triangles,
        /// white until SetColor, and grows the box by every vertex. Returns 0, or 1 when the file
        /// cannot be read or is no STL.
        /// </summary>
        public int Load(string filename, TopoModel model, RHBoundingBox box)
        {
            List<RHVector3> points = new List<RHVector3>();
            try
            {
                byte[] data = File.ReadAllBytes(filename);
                if (data.Length >= 84 && data.Length == 84 + 50L * BitConverter.ToUInt32(data, 80))
                {
                    // An 80-byte header and the triangle count, then 50 bytes a triangle: the
                    // normal, the three vertices and two attribute bytes.
                    for (int start = 84; start < data.Length; start += 50)
                    {
                        for (int i = start + 12; i < start + 48; i += 12)
                        {
                            points.Add(new RHVector3(BitConverter.ToSingle(data, i), BitConverter.ToSingle(data, i + 4), BitConverter.ToSingle(data, i + 8)));
                        }
                    }
                }
                else
                {
                    string[] lines = Encoding.ASCII.GetString(data).Split('\n');
                    if (!lines[0].TrimStart().StartsWith("solid"))
                    {
                        return 1;
                    }
                    foreach (string line in lines)
                    {
                        string[] item = MeshIOObj.Split(line);
                        if (item.Length == 4 && item[0] == "vertex")
                        {
                            points.Add(new RHVector3(MeshIOObj.Number(item[1]), MeshIOObj.Number(item[2]), MeshIOObj.Number(item[3])));
                        }
                    }
                }
            }
            catch (Exception)
            {
                return 1;
            }
            if (points.Count % 3 != 0)
            {
                return 1;
            }
            for (int i = 0; i < points.Count; i += 3)
            {
                model.triangles.Add(new TopoTriangle(new TopoVertex(points[i]), new TopoVertex(points[i + 1]), new TopoVertex(points[i + 2]), Color.White));
                box.Add(points[i]);
                box.Add(points[i + 1]);
                box.Add(points[i + 2]);
            }
            return 0;
        }
    }
}
