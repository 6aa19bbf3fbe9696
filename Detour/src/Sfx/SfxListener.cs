using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Detour.Sfx
{
    /// <summary>
    /// Interface for attaching to any game object you want to
    /// treat as the listener position for sound .
    /// Positional audio is determined by the position of the object
    /// that implements this interface in the Sound Manager.
    /// </summary>
    public interface SfxListener
    {
        /// <summary>
        /// Position sounds are heard from; positional sounds are placed relative to this point.
        /// </summary>
        Vector3 SfxListenerPosition();
    }
}
