using Microsoft.Xna.Framework;
using PalmEngine.Rendering;
using Xunit;

namespace Detour.Tests
{
    public class EngineTests
    {
        [Fact]
        public void CameraFrustumFollowsViewAndProjection()
        {
            Camera camera = new Camera();
            camera.Projection = Matrix.CreatePerspectiveFieldOfView((float)System.Math.PI / 4, 16f / 9f, 1f, 1000f);
            camera.CameraDirty = false;
            Matrix view = Matrix.CreateLookAt(new Vector3(0, 0, 10), Vector3.Zero, Vector3.Up);
            camera.View = view;
            Assert.True(camera.CameraDirty);

            // What lies before the camera is in view, what lies behind it is culled.
            Assert.True(new BoundingSphere(Vector3.Zero, 1f).Intersects(camera.ViewFrustrum));
            Assert.False(new BoundingSphere(new Vector3(0, 0, 30), 1f).Intersects(camera.ViewFrustrum));

            // Setting the same view again does not mark the camera dirty.
            camera.CameraDirty = false;
            camera.View = view;
            Assert.False(camera.CameraDirty);
        }
    }
}
