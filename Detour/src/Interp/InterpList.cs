/*
 * Holds a path as a queue of Interp3D segments: the front segment is the one playing, and each
 * added waypoint starts from the last segment's end values. Update plays the front segment and,
 * once it finishes, drops it and moves to the next. The final segment is kept after it ends, so
 * Mat, XYZ, Yaw and Pitch keep reporting the resting pose. Callers add waypoints and read the
 * current pose; they can also stop after the current segment or stretch the whole path to a set
 * time.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Linq;

namespace Detour.Interp
{
    public class InterpList : DetourBase
    {
        private LinkedList<Interp3D> Interps = new LinkedList<Interp3D>();

        public void Dispose()
        {
            foreach (Interp3D i in Interps)
                i.Dispose();
            Interps.Clear();
        }



        public void Add(Interp3D i)
        {
            Interps.AddLast(i);
        }

        public void Add(Vector3 worldXYZ, float duration)
        {
            if (Interps.Count == 0)
            {
                // The first point has nothing to chain from, so it becomes a stationary segment
                // lasting 0.001 s. It ends almost at once and gives later segments their start.
                Interps.AddLast(new Interp3D(worldXYZ, worldXYZ, 0.001f));
                return;
            }
            Interps.AddLast(new Interp3D(Interps.Last(), worldXYZ, duration));
        }

        public void Clear()
        {
            Dispose();
        }

        public int Count()
        {
            return Interps.Count();
        }

        public Tile TargetTile
        {
            get
            {
                if (Interps.Count() == 0)
                    return null;
                // Converts the front segment's end point to board indices by dividing by
                // TileSpacing, with Z giving the row. With a spacing of 10, an end of (35, 12)
                // gives Board[1][3]. Off-board indices give null.
                int x = (int)(Interps.First().X.EndV / Scenario.TileSpacing);
                int y = (int)(Interps.First().Z.EndV / Scenario.TileSpacing);

                if (!Sc.IsOffBoard(x, y))
                    return Sc.Board[y][x];
                return null;


            }
        }

        public void Halt()
        {
            // Keeps only the segment now playing: the others are disposed and removed, so motion
            // stops where that segment ends.
            if (Interps.Count <= 1)
                return;
            var firstI=Interps.First();
            Interps.RemoveFirst();

            Dispose();

            Interps.AddLast(firstI);
        }

        public void Update(float timeFactor)
        {

            if (Interps.Count == 0)
                return;

            Interps.First().Update(timeFactor);

            // The last segment is never removed here. The new front is advanced in the same frame
            // so it does not sit still for one update.
            if (Interps.First().IsDone() && Interps.Count > 1)
            {
                Interps.First().Dispose();
                Interps.RemoveFirst();
                Interps.First().Update(timeFactor);
            }
        }

        /// <summary>
        /// meaning a target of movement more than "here" has been specified
        /// </summary>
        public bool IsValid
        {
            get
            {
                return Interps.Count > 0;
            }
        }

        public bool IsDone
        {
            get
            {
                return Interps.Count == 0 || (Interps.Count == 1 && Interps.First().IsDone());
            }
        }
        public float FracToGo { get {
            if(Interps.Count == 0)
                return 0;
            return Interps.First().FracToGo(); }}

        /// <summary>
        /// original Position from this motion - set each frame in update
        /// </summary>
        public Matrix Mat
        {
            get
            {
                // An empty list reads as no transform, so XYZ is then the origin.
                if(Interps.Count == 0)
                    return Matrix.Identity;        // unit has no orders

                
                return Interps.First().Mat;
            }
        }

       


        public float Yaw
        {
            get
            {
                if (Interps.Count == 0 || Interps.First().Yaw == null)
                    return 0;

                return Interps.First().Yaw.V;
            }
        }

        public float Pitch
        {
            get
            {
                if (Interps.Count == 0 || Interps.First().Pitch == null)
                    return 0;

                return Interps.First().Pitch.V;
            }
        }

        public Vector3 XYZ { get {
            return Mat.Translation; }}

        public float Fade { get {
            if (Interps.Count == 0)
                return 1;
            return Interps.First().FadeAmount; }}

        public override string ToString()
        {
            var t = TargetTile;
            return "Count=" + Interps.Count() + (t != null ? " Target Tile = " +
                t.BoardX + ", " + t.BoardY : "");
        }

        internal void Scroll()
        {
            foreach (Interp3D i in Interps)
                i.Scroll();
        }

        public void JogUp(int YOffset)
        {
            if (Interps.Count == 0 || Interps.First().Pitch == null)
                return;

            // Raises the current segment by a fixed 30 at both ends, and only when that segment
            // has rotation channels.
            Interps.First().Y.StartV +=30;
            Interps.First().Y.EndV +=30;
        }

        public Vector3 GetWorldVelocity()
        {
            if (Count() == 0)
                return Vector3.Zero;

            return Interps.First().GetWorldVelocity();
        }

        internal void ScaleTimeTo(float durTot)
        {
            // Example: segments of 1 s and 3 s with durTot 2 give a ratio of 0.5, so they become
            // 0.5 s and 1.5 s. Durations are read from X, so every segment needs position
            // channels.
            var durTotMats = 0.0f;
            foreach (Interp3D i in Interps)
                durTotMats += i.X.Duration;

            // An empty list or a zero total would divide by zero, so in that case nothing changes.
            if (durTotMats == 0)
                return;

            var ratio = durTot / durTotMats;
            foreach (Interp3D i in Interps)
                i.ScaleDuration(ratio);

        }

        internal void ScaleDuration(float ratio)
        {
            foreach (Interp3D i in Interps)
                i.ScaleDuration(ratio);
        }
    }
}
