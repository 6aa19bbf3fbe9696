/*
 * Models a towed part behind a moving pivot, as a trailer follows a hitch. Each Update moves the
 * back wheel along the line toward the new pivot until it sits exactly BackWheelDistance away,
 * then derives orientation angles from that offset. Mat turns the angles and pivot into a world
 * matrix. Scroll moves both points one tile in Z so they stay put when the board scrolls.
 */
using PalmEngine;
using Microsoft.Xna.Framework;


namespace Detour.GamePlay
{
    public class DragState
    {
        public float BackWheelDistance;
        public Vector3 BackWheelLocation;
        public Vector3 Angles;
        public Vector3 PivotLocation;
        public DragState(float backWheelDistance, Vector3 backWheelLocation)
        {
            BackWheelDistance = backWheelDistance;
            BackWheelLocation = backWheelLocation;
        }

        public void Scroll()
        {
            BackWheelLocation.Z += Scenario.TileSpacing;
            PivotLocation.Z += Scenario.TileSpacing;
        }

        public void Update(Vector3 pivotLocation)
        {
            PivotLocation = pivotLocation;
            Vector3 d = BackWheelLocation - pivotLocation;
            float t = d.Length();

            // With the wheel on the pivot there is no direction to keep, so it stays put;
            // otherwise pivot (0,0,0), wheel (0,0,8) and distance 4 give factor 0.5 and a wheel at
            // (0,0,4).
            if ( t != 0.0f)
            {
                float factor = BackWheelDistance / t;
                BackWheelLocation = pivotLocation + factor * new Vector3(d.X, d.Y, d.Z);
            }

            d = BackWheelLocation - pivotLocation;
            d.X = -d.X;
            d.Y = -d.Y;
            Angles = MathUtils.ConvertOffsetsToAnglesFlat(d);         
        }

        public Matrix Mat
        {
            get
            {
                // Rotations apply in X, Z, Y order, then the pivot translation; changing the order
                // changes the orientation.
                return Matrix.CreateRotationX(Angles.X) *
                        Matrix.CreateRotationZ(Angles.Z) *
                        Matrix.CreateRotationY(Angles.Y) *
                        Matrix.CreateTranslation(PivotLocation);
            }
        }
    }
}
