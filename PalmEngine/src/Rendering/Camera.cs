/*
 * Holds a camera's view and projection matrices, rebuilds a culling frustum from their product and
 * flags the camera dirty when they are assigned.
 */
using Microsoft.Xna.Framework;

namespace PalmEngine.Rendering
{
    public class Camera
    {
        Matrix view;
        Matrix projection;

        public bool DoViewCulling;
        public BoundingFrustum ViewFrustrum = new BoundingFrustum(Matrix.Identity);
        public Vector3 Position;

        /// <summary>
        /// The renderer clears this once it has used the new matrices.
        /// </summary>
        public bool CameraDirty = false;

        public Matrix View
        {
            get
            {
                return view;
            }

            // Only a different matrix rebuilds the frustum and sets the dirty flag.
            set
            {
                if (view != value)
                {
                    view = value;
                    ViewFrustrum.Matrix = view * projection;
                    CameraDirty = true;
                }
            }
        }

        public Matrix Projection
        {
            get
            {
                return projection;
            }

            // Unlike View, this marks the camera dirty on every assignment, even with an equal
            // matrix.
            set
            {
                CameraDirty = true;
                projection = value;
                ViewFrustrum.Matrix = view * projection;
            }
        }
    }
}
