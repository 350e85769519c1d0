/*
 * Checks HeadTrackingReset on the driver and the OBJ loader MeshIOObj. The mesh tests write small
 * OBJ and MTL files into the fixture's userFolder and give Load a model list and a bounding box to
 * fill. Load returns 0 on success. It returns 1 for a missing file, a face index past the vertices
 * read, a missing material library, or a coordinate that is not a number.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using StandIn;
using XYZ.MeshInOut;
using XYZ.model.geom;
using Xunit;

namespace ElmeZa.UI.Tests
{
    public class HeadTrackingTests : StandInFixture
    {
        [Fact]
        public void HeadTrackingReset_SetsTheResetOnTheHeadTrackingJackAlone()
        {
            // The capture jack has the property too, so a reset sent to it would show.
            device.AudioEndpoints[StandInDevice.CaptureUid]["HeadTracking_Reset"] = 0;
            // The rebuild comes after the edit, so the jack list is built from the changed
            // properties.
            driver.RebuildAllDeviceList();

            driver.HeadTrackingReset();

            // Only the render jack, the one carrying CLC_HeadTracking, gets the reset set to 1.
            Assert.Equal(1, (int)device.AudioEndpoints[StandInDevice.RenderUid]["HeadTracking_Reset"]);
            Assert.Equal(0, (int)device.AudioEndpoints[StandInDevice.CaptureUid]["HeadTracking_Reset"]);
        }

        [Fact]
        public void MeshIOObj_LoadsEachObjectInItsMaterialColoursAndGrowsTheBox()
        {
            // Kd values are scaled by 255, so 1, 0.2, 0 becomes the colour (255, 51, 0).
            File.WriteAllText(Path.Combine(userFolder, "head.mtl"), "newmtl skin\nKd 1 0.2 0\n");
            string obj = Path.Combine(userFolder, "head.obj");
            // Face indices count from 1 and may carry texture and normal indices after slashes,
            // which do not affect the positions. In the Eye object, with four vertices read, -4 is
            // vertex 1 and -1 is vertex 4.
            File.WriteAllText(obj, "mtllib head.mtl\no Face\nv 0 0 0\nv 2 0 0\nv 2 1 0\nv 0 1 3\nusemtl skin\nf 1/1/1 2/2/2 3/3/3 4/4/4\n" +
                "o Eye\nusemtl other\nf -4//1 -3//1 -1//1\n");
            var models = new List<TopoModel>();
            var box = new RHBoundingBox();

            Assert.Equal(0, new MeshIOObj().Load(obj, models, box));

            Assert.Equal(2, models.Count);
            // The quad is split into two triangles around its first vertex.
            List<TopoTriangle> face = models[0].triangles.triangles;
            // The quad 1 2 3 4 becomes the triangles (1,2,3) and (1,3,4). The x values of the
            // first are 0, 2, 2, and the z values of the second, from vertices 1, 3 and 4, are 0,
            // 0, 3.
            Assert.Equal(new[] { 0.0, 2, 2 }, face[0].vertices.Select(v => v.pos.x));
            Assert.Equal(new[] { 0.0, 0, 3 }, face[1].vertices.Select(v => v.pos.z));
            Assert.Equal(Color.FromArgb(255, 51, 0), face[1].color);
            // Negative indices count back from the last vertex; an unknown material is white.
            TopoTriangle eye = models[1].triangles.triangles.Single();
            // Index -4 resolves to the very vertex object the Face quad used, so objects in one
            // file share vertices rather than copying them.
            Assert.Same(face[0].vertices[0], eye.vertices[0]);
            Assert.Equal(3, eye.vertices[2].pos.z);
            Assert.Equal(Color.White.ToArgb(), eye.color.ToArgb());
            // The box grows over every vertex: x spans 0 to 2, y 0 to 1 and z 0 to 3, giving a
            // size of (2, 1, 3).
            Assert.Equal(new[] { 2.0, 1, 3 }, new[] { box.Size.x, box.Size.y, box.Size.z });
            Assert.Equal(3f, box.zMaxf);

            // After an early triangle goes, a later one can still be removed.
            TopoTriangleStorage storage = models[0].triangles;
            // The first triangle is removed and then one added after it, so removal must still
            // find later entries once an earlier one is gone.
            TopoTriangle first = face[0], second = face[1];
            storage.Add(eye);
            Assert.True(storage.Remove(first));
            Assert.True(storage.Remove(eye));
            Assert.Equal(new[] { second }, storage.triangles);
        }

        [Fact]
        public void MeshIO_BadFilesGiveAnErrorCodeAndAnEmptyBoxStaysZero()
        {
            string obj = Path.Combine(userFolder, "bad.obj");
            var box = new RHBoundingBox();
            // A missing file returns 1 and leaves the box empty, and an empty box reports a size
            // of 0 and a minimum of 0.
            Assert.Equal(1, new MeshIOObj().Load(Path.Combine(userFolder, "none.obj"), new List<TopoModel>(), box));
            Assert.Equal(0, box.Size.Length);
            Assert.Equal(0f, box.xMinf);

            // Each file below fails in one way and must return 1: a face index 3 with only two
            // vertices, a material library that does not exist, and a coordinate that is not a
            // number.
            File.WriteAllText(obj, "v 0 0 0\nv 1 0 0\nf 1 2 3\n");
            Assert.Equal(1, new MeshIOObj().Load(obj, new List<TopoModel>(), box));
            File.WriteAllText(obj, "mtllib none.mtl\n");
            Assert.Equal(1, new MeshIOObj().Load(obj, new List<TopoModel>(), box));
            File.WriteAllText(obj, "v 0 zero 0\n");
            Assert.Equal(1, new MeshIOObj().Load(obj, new List<TopoModel>(), box));
        }
    }
}
