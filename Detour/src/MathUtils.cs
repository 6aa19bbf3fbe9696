namespace Detour {
    using System;
    using Microsoft.Xna.Framework;

    public class MathUtils {
        /// <summary>
        /// This is perfect for projectiles that want to be on a sphere, or flying around someone.
        /// The actual MayaICopy sorta works, this is a bit simpler.
        /// </summary>
        public static Vector3 ConvertOffsetsToAnglesFlat(Vector3 delta) {
            // Yaw in Y is measured in the XZ plane, and pitch in Z is measured against the
            // horizontal distance. X, the roll, is always 0. For example, (1,1,0) gives Y=0 and
            // Z=π/4.
            Vector3 R = Vector3.Zero;
            R.Y = (float)Math.Atan2(delta.Z, delta.X);
            float horizontalDistance = (float)Math.Sqrt(delta.X * delta.X + delta.Z * delta.Z);
            R.Z = (float)Math.Atan2(delta.Y, horizontalDistance);
            R.X = 0;
            return R;
        }

        /// <summary>
        /// This function uses the MayaICopy technique to convert summed offsets into
        /// an angle representation.  It adjusts all the angles to be positive or negative.
        /// </summary>
        public static Vector3 ConvertOffsetsToAngles(Vector3 delta) {
            Vector3 R = Vector3.Zero;
            // X is negated here, unlike the flat version, so (1,0,0) gives a Y of π rather than 0.
            R.Y = (float)Math.Atan2(delta.Z, -delta.X);
            float horizontalDistance = (float)Math.Sqrt(delta.X * delta.X + delta.Z * delta.Z);
            R.Z = (float)Math.Atan2(delta.Y, horizontalDistance);
            R.X = (float)Math.Atan2(delta.Y, delta.Z);
            return R;
        }
    }
}
