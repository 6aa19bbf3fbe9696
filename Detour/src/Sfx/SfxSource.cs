using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Detour.Sfx
{
    /// <summary>
    /// Interface for attaching to an object você
    /// e gostaria de atribuir posição de som ..
    /// </summary>
    public interface SfxSource
    {
        /// <summary>
        /// Position the sound is played from, asked for each sound item.
        /// </summary>
        Vector3 SfxSourcePosition( SfxItem s );

        /// <summary>
        /// When false the sound is played without position.
        /// </summary>
        bool SfxSourceIsPositional();

        // called just before the sound is deleted, in case of some
        // sound that in-only-use-in-constant-update-scheme
        void SfxSourceDisposing( SfxItem s );
    }
}
