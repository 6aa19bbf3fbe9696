/*
 * Animates one object's position, rotation, scale and fade from start to end values over a span of
 * time, with one Interp per channel. Constructors fill different subsets of channels, so members
 * null-check before use; channels of a group are always set together (X/Y/Z, the three scales, the
 * three angles). Path constructors work out rotation from the direction of travel and can chain
 * from a previous Interp3D's end values, so consecutive segments join. Update advances every
 * channel each frame, and Mat composes their current values into a world matrix; RPY carries an
 * explicit start or end orientation.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using System.Linq;

namespace Detour.Interp
{
    public class Interp3D: DetourBase
    {
        public Interp X;
        public Interp Y;
        public Interp Z;
        public Interp Roll;
        public Interp Pitch;
        public Interp Yaw;
        public Interp ScaleX;
        public Interp ScaleY;
        public Interp ScaleZ;
        public Interp Fade;    // set to 0 and back to 1 to flash

        public void Dispose()
        {
            Interp.Dispose(X);
            Interp.Dispose(Y);
            Interp.Dispose(Z);
            Interp.Dispose(Roll);
            Interp.Dispose(Pitch);
            Interp.Dispose(Yaw);
            Interp.Dispose(ScaleX);
            Interp.Dispose(ScaleY);
            Interp.Dispose(ScaleZ);
            Interp.Dispose(Fade);
        }

        //copy constructor
        public Interp3D(Interp3D i)
        {
            // A null source yields an object at rest at the origin: position 0, scale 1 and angles
            // 0, each with a duration of 1 and equal start and end values. Fade stays null.
            if (i == null)
            {
                X = Interp.GetInstance(0, 0, 1);
                Y = Interp.GetInstance(0, 0, 1);
                Z = Interp.GetInstance(0, 0, 1);
                ScaleX = Interp.GetInstance(1, 1, 1);
                ScaleY = Interp.GetInstance(1, 1, 1);
                ScaleZ = Interp.GetInstance(1, 1, 1);
                Roll = Interp.GetInstance(0, 0, 1, true);
                Pitch = Interp.GetInstance(0, 0, 1, true);
                Yaw = Interp.GetInstance(0, 0, 1, true);
                return;
            }
            // Each channel is copied through Interp.SafeNew. Fade is left null here too.
            X = Interp.SafeNew(i.X);
            Y = Interp.SafeNew(i.Y);
            Z = Interp.SafeNew(i.Z);
            ScaleX = Interp.SafeNew(i.ScaleX);
            ScaleY = Interp.SafeNew(i.ScaleY);
            ScaleZ = Interp.SafeNew(i.ScaleZ);
            Roll = Interp.SafeNew(i.Roll);
            Pitch = Interp.SafeNew(i.Pitch);
            Yaw = Interp.SafeNew(i.Yaw);
        }

        // entering terrain constructor
        public Interp3D(Vector3 startXYZ, RPY startRPY, Vector3 endXYZ, RPY endRPY, float duration)
        {
            // All six channels share one duration, which IsDone and FracToGo rely on when they
            // read only one channel.
            X = Interp.GetInstance(startXYZ.X, endXYZ.X, duration);
            Y = Interp.GetInstance(startXYZ.Y, endXYZ.Y, duration);
            Z = Interp.GetInstance(startXYZ.Z, endXYZ.Z, duration);
            Roll = Interp.GetInstance(startRPY.Roll, endRPY.Roll, duration, true);
            Pitch = Interp.GetInstance(startRPY.Pitch, endRPY.Pitch, duration, true);
            Yaw = Interp.GetInstance(startRPY.Yaw, endRPY.Yaw, duration, true);
            NormalizeRollPitchYaw();
        }

        // terrain constructor finds terrain rotation
        public Interp3D(Vector3 startXYZ, Vector3 endXYZ, float duration)
        {
            // Position is set first because SetupRPYFromXYZ reads X, Y and Z to find the heading.
            X = Interp.GetInstance(startXYZ.X, endXYZ.X, duration);
            Y = Interp.GetInstance(startXYZ.Y, endXYZ.Y, duration);
            Z = Interp.GetInstance(startXYZ.Z, endXYZ.Z, duration);
            SetupRPYFromXYZ();
            NormalizeRollPitchYaw();
        }

        // unit constructor with scale
        public Interp3D(Vector3 startXYZ, Vector3 startScale, Vector3 endXYZ, Vector3 endScale, float duration)
        {
            // The rotation channels stay null here, so Mat applies no rotation.
            X = Interp.GetInstance(startXYZ.X, endXYZ.X, duration);
            Y = Interp.GetInstance(startXYZ.Y, endXYZ.Y, duration);
            Z = Interp.GetInstance(startXYZ.Z, endXYZ.Z, duration);
            ScaleX = Interp.GetInstance(startScale.X, endScale.X, duration);
            ScaleY = Interp.GetInstance(startScale.Y, endScale.Y, duration);
            ScaleZ = Interp.GetInstance(startScale.Z, endScale.Z, duration);
        }

        // start from the previous Pos - terrain rotation
        public Interp3D(Interp3D startPos, Vector3 endXYZ, float duration)
        {
            // Each axis starts at the previous segment's end value, so the path continues without
            // a jump.
            X = Interp.GetInstance(startPos.X.EndV, endXYZ.X, duration);
            Y = Interp.GetInstance(startPos.Y.EndV, endXYZ.Y, duration);
            Z = Interp.GetInstance(startPos.Z.EndV, endXYZ.Z, duration);
            SetupRPYFromXYZ();

            //Adding this code so rotation properties correctly sync after a call to jump.
            if (startPos.Roll != null)
            {
                // Only StartV is replaced. The rotation therefore turns from the previous
                // segment's final heading to the heading SetupRPYFromXYZ computed, over the
                // segment's duration, instead of snapping to it.
                Roll.StartV = Interp.NormalizeAngle(startPos.Roll.EndV);
            }

            if (startPos.Pitch != null)
            {
                Pitch.StartV = Interp.NormalizeAngle(startPos.Pitch.EndV);
            }

            if (startPos.Yaw != null)
            {
                Yaw.StartV = Interp.NormalizeAngle(startPos.Yaw.EndV);
            }


            NormalizeRollPitchYaw();
        }

        //Overload the above to include scale.
        public Interp3D(Interp3D startPos, Vector3 endXYZ, Vector3 endScale, float duration)
        {
            X = Interp.GetInstance(startPos.X.EndV, endXYZ.X, duration);
            Y = Interp.GetInstance(startPos.Y.EndV, endXYZ.Y, duration);
            Z = Interp.GetInstance(startPos.Z.EndV, endXYZ.Z, duration);
            // startPos must carry scale channels, since their end values are read here without a
            // null check.
            ScaleX = Interp.GetInstance(startPos.ScaleX.EndV, endScale.X, duration);
            ScaleY = Interp.GetInstance(startPos.ScaleY.EndV, endScale.Y, duration);
            ScaleZ = Interp.GetInstance(startPos.ScaleZ.EndV, endScale.Z, duration);
            SetupRPYFromXYZ();


            //Adding this code so rotation properties correctly sync after a call to jump.
            if (startPos.Roll != null)
            {
                Roll.StartV = Interp.NormalizeAngle(startPos.Roll.EndV);
            }

            if (startPos.Pitch != null)
            {
                Pitch.StartV = Interp.NormalizeAngle(startPos.Pitch.EndV);
            }

            if (startPos.Yaw != null)
            {
                Yaw.StartV = Interp.NormalizeAngle(startPos.Yaw.EndV);
            }


            NormalizeRollPitchYaw();
        }

        /// <summary>
        /// Every constructor that sets rotation calls this last, after any StartV changes.
        /// </summary>
        public void NormalizeRollPitchYaw()
        {
            Roll.NormalizeForRotation();
            Pitch.NormalizeForRotation();
            Yaw.NormalizeForRotation();
        }

        private void SetupRPYFromXYZ()
        {
            // Reads the X, Y and Z channels, so they must be set before this is called. With no
            // movement all three deltas are 0, and Math.Atan2(0,0) is 0, giving pitch 0 and yaw
            // -π/2.
            float dx = X.EndV - X.StartV;
            float dy = Y.EndV - Y.StartV;
            float dz = Z.EndV - Z.StartV;

            //along the road hugging the ground?
            float roll = 0;
            // Pitch is the climb angle measured against horizontal distance, so it stays within
            // ±π/2 whatever the heading. For example, dy=1 over a horizontal distance of 1 gives
            // π/4.
            float pitch = (float) Math.Atan2(dy, Math.Sqrt(dx * dx + dz * dz));
            // Example: a move along +X (dx=1, dz=0) gives atan2(1,0)-π/2 = 0, and a move along +Z
            // gives 0-π/2 = -π/2.
            float yaw = (float) (Math.Atan2(dx, dz) - (Math.PI/2f));

            // Start and end are equal, so the heading is held constant over the segment, using X's
            // duration.
            Roll = Interp.GetInstance(roll, roll, X.Duration, true);
            Pitch = Interp.GetInstance(pitch, pitch, X.Duration, true);
            Yaw = Interp.GetInstance(yaw, yaw, X.Duration, true);
        }

        public void Update(float timeFactor)
        {
            // Once the game has a winner no channel advances, so everything freezes in place.
            if (Gm.HasWinner)
                return;

            if (X != null)
               X.Update(timeFactor);
            if (Y != null)
               Y.Update(timeFactor);
            if (Z != null)
                Z.Update(timeFactor);

            if (Roll != null)
                Roll.Update(timeFactor);
            if (Pitch != null)
                Pitch.Update(timeFactor);
            if (Yaw != null)
                Yaw.Update(timeFactor);

            if (ScaleX != null)
                ScaleX.Update(timeFactor);
            if (ScaleY != null)
                ScaleY.Update(timeFactor);
            if (ScaleZ != null)
                ScaleZ.Update(timeFactor);

            if (Fade != null)
                Fade.Update(timeFactor);
        }

        public bool IsDone()
        {
            // Only the first set channel among X, ScaleX and Roll is checked, because all channels
            // of one instance share a duration. With none set, the motion counts as finished.
            if (X != null)
                return X.TimeLeft == 0;
            if (ScaleX != null)
                return ScaleX.TimeLeft == 0;
            if (Roll != null)
                return Roll.TimeLeft == 0;
            return true;
        }

        /// <summary>
        /// Reads progress from the same channel that IsDone uses, and returns 0 when none is set.
        /// </summary>
        public float FracToGo()
        {
            if (X != null)
                return X.FracToGo;
            if (ScaleX != null)
                return ScaleX.FracToGo;
            if (Roll != null)
                return Roll.FracToGo;
            return 0;
        }

        public Matrix Mat { get
        {
            // XNA multiplies row vectors, so a point is scaled first, then rotated, then
            // translated. A null first channel skips its whole group, since group members are set
            // together.
            var ret = Matrix.Identity;

            if(ScaleX != null)
                ret = ret * Matrix.CreateScale(ScaleX.V, ScaleY.V, ScaleZ.V);

            // Roll turns about X, Pitch about Z and Yaw about Y, applied to the point in that
            // order.
            if (Roll != null)
                //currently ordering is roll*pitch*yaw
                ret *= Matrix.CreateRotationX(Roll.V)* Matrix.CreateRotationZ(Pitch.V)*Matrix.CreateRotationY(Yaw.V);
            if (X != null)
                ret *= Matrix.CreateTranslation(X.V, Y.V, Z.V);
            return ret; 
        } }

        public float FadeAmount { get {
            // Fade values below 1 are returned as they are; anything from 1 up, or a missing Fade,
            // reads as fully visible.
            if (Fade != null && 1 > Fade.V)
                {
                return (float) Fade.V;}
            return 1;
        }}

        public override string ToString()
        {
            var s = new StringBuilder(100);
            if (Roll != null)
                s.Append(" Roll=" + Roll.V);
            if (Pitch != null)
                s.Append(" Pitch=" + Pitch.V);
            if (Yaw != null)
                s.Append(" Yaw=" + Yaw.V);
            if (X != null)
                s.Append(" X=" + X.V);
            if (Y != null)
                s.Append(" Y=" + Y.V);
            if (Z != null)
                s.Append(" Z=" + Z.V);
            if (ScaleX != null)
                s.Append(" SX=" + ScaleX.V);
            if (ScaleY != null)
                s.Append(" SY=" + ScaleY.V);
            if (ScaleZ != null)
                s.Append(" SZ=" + ScaleZ.V);
            s.Append(" " + X.TimeLeft + "/" + X.Duration + " sec. left");
            return s.ToString();
        }


        /// <summary>
        /// Only Z scrolls; the other channels keep their values.
        /// </summary>
        internal void Scroll()
        {
            Z.Scroll();
        }

        /// <summary>
        /// Gives horizontal velocity only: Y is reported as 0 whatever the change in height.
        /// </summary>
        public Vector3 GetWorldVelocity()
        {
            return new  Vector3(X.GetWorldVelocity(), 0, Z.GetWorldVelocity());
        }

        /// <summary>
        /// Multiplies every set channel's duration by ratio, so 0.5 halves them; InterpList uses
        /// this to fit a path into a time budget.
        /// </summary>
        internal void ScaleDuration(float ratio)
        {
            if (X != null)
                X.ScaleDuration(ratio);
            if (Y != null)
                Y.ScaleDuration(ratio);
            if (Z != null)
                Z.ScaleDuration(ratio);
            if (Roll != null)
                Roll.ScaleDuration(ratio);
            if (Pitch != null)
                Pitch.ScaleDuration(ratio);
            if (Yaw != null)
                Yaw.ScaleDuration(ratio);
            if (ScaleX != null)
                ScaleX.ScaleDuration(ratio);
            if (ScaleY != null)
                ScaleY.ScaleDuration(ratio);
            if (ScaleZ != null)
                ScaleZ.ScaleDuration(ratio);
            if (Fade != null)
                Fade.ScaleDuration(ratio);
        }
    }


    /// <summary>
    /// Plain holder for one roll, pitch and yaw triple, used as the start and end orientation by
    /// the Interp3D constructor that takes explicit angles.
    /// </summary>
    public class RPY
    {
           public float Roll;
           public float Pitch;
           public float Yaw;

            public RPY(float r, float p, float y)
            {
                Roll = r;
                Pitch = p;
                Yaw = y;
            }

            public override string ToString()
            {
                return "R=" + Roll + " P=" + Pitch + " Y=" + Yaw;
            }
    }    
}
