/*
 * Holds per-model settings read through the content serializer: an optional local light, a marker
 * array and material colours. Fields marked Optional keep their initial values when the content
 * omits them. A model without them gets white specular and diffuse colours, 0.2 grey ambient and a
 * specular power of 16. Marker, a name plus a position, is the base of the other marker types.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace PalmEngine
{
    public class ModelData
    {
        [ContentSerializer(Optional = true, AllowNull = true)]
        public LightMarker LocalLight;
        public Marker[] Data;

        [ContentSerializer(Optional=true)] public float SpecularPower = 16;
        [ContentSerializer(Optional=true)] public Vector3 SpecularColor = new Vector3(1, 1, 1);
        [ContentSerializer(Optional = true)]public Vector3 DiffuseColor = new Vector3(1, 1, 1);
        [ContentSerializer(Optional = true)]public Vector3 AmbientColor = new Vector3(0.2f, 0.2f, 0.2f);

        public ModelData()
        {
            this.Data = new Marker[]{};
        }
        public ModelData(Marker[] data)
        {
            this.Data = data;
        }
    }
    public class Marker
    {
        public String Name;
        public Vector3 Position;
    }    
}
