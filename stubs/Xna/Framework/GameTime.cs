// Stand-in for XNA 3.1: game time and real time of one update or draw.
using System;

namespace Microsoft.Xna.Framework
{
	public enum PlayerIndex { One, Two, Three, Four }

	public class GameTime
	{
		public GameTime()
		{
		}

		public GameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime, TimeSpan totalGameTime, TimeSpan elapsedGameTime, bool isRunningSlowly)
		{
			TotalRealTime = totalRealTime;
			ElapsedRealTime = elapsedRealTime;
			TotalGameTime = totalGameTime;
			ElapsedGameTime = elapsedGameTime;
			IsRunningSlowly = isRunningSlowly;
		}

		public TimeSpan TotalRealTime { get; internal set; }
		public TimeSpan ElapsedRealTime { get; internal set; }
		public TimeSpan TotalGameTime { get; internal set; }
		public TimeSpan ElapsedGameTime { get; internal set; }
		public bool IsRunningSlowly { get; internal set; }
	}
}
