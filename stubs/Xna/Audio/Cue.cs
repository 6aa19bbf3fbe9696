// Stand-in for XNA 3.1: an XACT cue, and the 3D positions a cue is played at. The banks hold no
// sounds, so a cue's sound lasts no time: a cue is prepared until played or stopped, and a played
// cue is over at once (it is never found playing or paused, and so never needs stopping).
namespace Microsoft.Xna.Framework.Audio
{
	public enum AudioStopOptions { AsAuthored, Immediate }

	public class Cue
	{
		internal Cue(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
		public bool IsPlaying { get { return false; } }
		public bool IsPaused { get { return false; } }
		public bool IsStopped { get; private set; }

		public void Play()
		{
			IsStopped = true;
		}

		public void Stop(AudioStopOptions options)
		{
			IsStopped = true;
		}

		/// <summary>Nothing is playing to pause or resume.</summary>
		public void Pause()
		{
		}

		public void Resume()
		{
		}

		/// <summary>A cue with no sound has nothing to place.</summary>
		public void Apply3D(AudioListener listener, AudioEmitter emitter)
		{
		}

		public void Dispose()
		{
		}
	}

	public class AudioEmitter
	{
		public Vector3 Position { get; set; }
	}

	public class AudioListener
	{
		public Vector3 Position { get; set; }
		public Vector3 Forward { get; set; }
		public Vector3 Up { get; set; }
	}
}
