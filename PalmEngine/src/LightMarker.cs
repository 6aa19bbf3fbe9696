/*
 * Marker with an RGB colour; Model turns a non-null one into its local Light.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace PalmEngine
{
    public class LightMarker : Marker
    {
        public Vector3 Color;
     
    }   
}
