/*
 * Groups the XNA audio engine, wave bank and sound bank as public fields; nothing here loads them.
 */
using System.Windows.Forms;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

namespace Detour {
    public class SoundMaker {
        public AudioEngine TheAudioEngine;
        public WaveBank TheWaveBank;
        public SoundBank TheSoundBank;
    }
}
