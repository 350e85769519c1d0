using System;

namespace XYZ.model.geom
{
    /// <summary>
    /// An empty box has size 0 and every bound at 0.
    /// </summary>
    public class RHBoundingBox
    {
        private RHVector3 minPoint = new RHVector3(0, 0, 0);
        private RHVector3 maxPoint = new RHVector3(0, 0, 0);
        private bool empty = true;

        public void Add(RHVector3 point)
        {
            // The first point sets both corners, so the box does not stretch back to the initial
            // zeros. The Min and Max lines below then leave them unchanged.
            if (empty)
            {
                minPoint = maxPoint = point;
                empty = false;
            }
            minPoint = new RHVector3(Math.Min(minPoint.x, point.x), Math.Min(minPoint.y, point.y), Math.Min(minPoint.z, point.z));
            maxPoint = new RHVector3(Math.Max(maxPoint.x, point.x), Math.Max(maxPoint.y, point.y), Math.Max(maxPoint.z, point.z));
        }

        public RHVector3 Size
        {
            get { return new RHVector3(maxPoint.x - minPoint.x, maxPoint.y - minPoint.y, maxPoint.z - minPoint.z); }
        }

        /// <summary>
        /// These casts to float keep only about seven significant digits.
        /// </summary>
        public float xMinf { get { return (float)minPoint.x; } }
        public float yMinf { get { return (float)minPoint.y; } }
        public float zMinf { get { return (float)minPoint.z; } }
        public float xMaxf { get { return (float)maxPoint.x; } }
        public float yMaxf { get { return (float)maxPoint.y; } }
        public float zMaxf { get { return (float)maxPoint.z; } }
    }
}
