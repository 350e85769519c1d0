namespace XYZ.model.geom
{
    public class TopoVertex
    {
        public RHVector3 pos;

        public TopoVertex(RHVector3 pos)
        {
            // The given vector is kept itself, not copied, so changing it moves this vertex.
            this.pos = pos;
        }
    }
}
