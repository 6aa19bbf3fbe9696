// Stand-in for XNA 3.1: the XACT audio engine and its banks. There is no sound here and no audio
// file is read: the engine keeps its global variables and category volumes, and its banks hand
// out cues that play nothing.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Audio
{
	public class AudioEngine
	{
		internal readonly Dictionary<string, float> GlobalVariables = new Dictionary<string, float>();
		internal readonly Dictionary<string, float> CategoryVolumes = new Dictionary<string, float>();

		public AudioEngine(string settingsFile)
		{
		}

		public AudioCategory GetCategory(string name)
		{
			return new AudioCategory(this, name);
		}

		public void SetGlobalVariable(string name, float value)
		{
			GlobalVariables[name] = value;
		}

		/// <summary>No cue is ever under way (see Cue.Play), so there is nothing to advance.</summary>
		public void Update()
		{
		}
	}

	public struct AudioCategory
	{
		readonly AudioEngine engine;

		internal AudioCategory(AudioEngine engine, string name)
		{
			this.engine = engine;
			Name = name;
		}

		/// <summary>Null for a category not got from an engine.</summary>
		public string Name { get; private set; }

		public void SetVolume(float volume)
		{
			engine.CategoryVolumes[Name] = volume;
		}
	}

	public class WaveBank
	{
		public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename)
		{
		}

		public WaveBank(AudioEngine audioEngine, string streamingWaveBankFilename, int offset, short packetsize)
		{
		}
	}

	public class SoundBank
	{
		public SoundBank(AudioEngine audioEngine, string filename)
		{
		}

		public Cue GetCue(string name)
		{
			return new Cue(name);
		}
	}
}
