using System.Runtime.InteropServices;
using Microsoft.Xna.Framework.Graphics;
using System.Diagnostics;

namespace PalmEngine.Rendering
{
    public class PIXTools
    {
        /// <summary>
        /// Direct3D 9 performance markers that show up as named regions in a PIX capture.
        /// </summary>
        [DllImport("d3d9.dll", CharSet = CharSet.Auto)]
        private static extern int D3DPERF_BeginEvent(uint col, string wszName);

        [DllImport("d3d9.dll")]
        private static extern int D3DPERF_EndEvent();

        /// <summary>
        /// Call this function to define the begining of a PIX profiling event.
        /// </summary>
        /// <param name="eventName">When passed to PIX, after the application has been run, the event will appear by the name specified.</param>
        [Conditional("DEBUG")]
        public static void BeginEvent(string eventName)
        {
            // The return value is ignored, so a failing marker never affects rendering.
            int result = D3DPERF_BeginEvent(Color.Black.PackedValue, eventName);
        }

        /// <summary>
        /// Call this function to define the end of a PIX profiling event.
        /// </summary>
        [Conditional("DEBUG")]
        public static void EndEvent()
        {
            int result = D3DPERF_EndEvent();
        }
    }
}
