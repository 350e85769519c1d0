using System;

namespace XYZ.model.geom
{
    public class RHVector3
    {
        public double x;
        public double y;
        public double z;

        public RHVector3(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public double Length
        {
            get { return Math.Sqrt(x * x + y * y + z * z); }
        }

        /// <summary>
        /// This is the straight-line distance. For example, from (0,0,0) to (3,4,0) it is 5.
        /// </summary>
        public double Distance(RHVector3 point)
        {
            return new RHVector3(point.x - x, point.y - y, point.z - z).Length;
        }
    }
}
