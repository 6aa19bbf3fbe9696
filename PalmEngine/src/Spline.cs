/*
 * Marker that carries an array of positions besides its own name and position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace PalmEngine
{
    public class Spline : Marker
    {
        public Vector3[] Positions;
    }   
}
