/*
 * Holds a bucket of vertices and grows a bounding box around their positions as they are added.
 */
using System.Collections.Generic;

namespace XYZ.model.geom
{
    public class TopoVertexStorageLeaf
    {
        public RHBoundingBox box = new RHBoundingBox();
        public List<TopoVertex> vertices = new List<TopoVertex>(); 
        public void Add(TopoVertex vertex)
        {
            vertices.Add(vertex);
            box.Add(vertex.pos);
        }

        public int LargestDimension()
        {
            RHVector3 vec = box.Size;
            // Returns 0, 1 or 2 for x, y or z; x wins only when it is strictly largest, so a size
            // of (2, 2, 1) gives 1.
            if (vec.x > vec.y && vec.x > vec.z)
            {
                return 0;
            }
            if (vec.y > vec.z)
            {
                return 1;
            }
            return 2;
        }

        public TopoVertex SearchPoint(RHVector3 vertex)
        {
            foreach (TopoVertex v in vertices)
            {
                // A linear scan returns the first vertex closer than 0.001, or null if there is
                // none.
                if (vertex.Distance(v.pos) < 0.001f)
                {
                    return v;
                }
            }
            return null;
        }
    }
}
