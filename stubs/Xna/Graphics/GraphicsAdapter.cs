// Stand-in for XNA 3.1: the display adapter, answered from this machine's primary screen.
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Graphics
{
	public enum DeviceType { Hardware = 1 }

	public enum MultiSampleType
	{
		None = 0, NonMaskable = 1, TwoSamples = 2, ThreeSamples = 3, FourSamples = 4, FiveSamples = 5,
		SixSamples = 6, SevenSamples = 7, EightSamples = 8, NineSamples = 9, TenSamples = 10,
		ElevenSamples = 11, TwelveSamples = 12, ThirteenSamples = 13, FourteenSamples = 14,
		FifteenSamples = 15, SixteenSamples = 16
	}

	public class DisplayMode
	{
		internal DisplayMode(int width, int height, SurfaceFormat format)
		{
			Width = width;
			Height = height;
			Format = format;
		}

		public int Width { get; private set; }
		public int Height { get; private set; }
		public SurfaceFormat Format { get; private set; }
	}

	public class DisplayModeCollection : IEnumerable<DisplayMode>
	{
		readonly List<DisplayMode> modes;

		internal DisplayModeCollection(List<DisplayMode> modes)
		{
			this.modes = modes;
		}

		public IEnumerator<DisplayMode> GetEnumerator() { return modes.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return modes.GetEnumerator(); }
	}

	public class GraphicsAdapter
	{
		static readonly int[,] commonSizes =
		{
			{ 640, 480 }, { 800, 600 }, { 1024, 768 }, { 1280, 720 }, { 1280, 800 }, { 1280, 1024 },
			{ 1366, 768 }, { 1440, 900 }, { 1600, 900 }, { 1680, 1050 }, { 1920, 1080 }, { 1920, 1200 }, { 2560, 1440 }
		};

		public static GraphicsAdapter DefaultAdapter { get; } = new GraphicsAdapter();

		GraphicsAdapter()
		{
		}

		public DisplayMode CurrentDisplayMode
		{
			get
			{
				System.Drawing.Rectangle screen = Screen.PrimaryScreen.Bounds;
				return new DisplayMode(screen.Width, screen.Height, SurfaceFormat.Color);
			}
		}

		/// <summary>The usual sizes that fit on the screen, and the screen's own size, smallest first.</summary>
		public DisplayModeCollection SupportedDisplayModes
		{
			get
			{
				DisplayMode current = CurrentDisplayMode;
				List<DisplayMode> modes = new List<DisplayMode>();
				for (int i = 0; i < commonSizes.GetLength(0); i++)
				{
					// XNA lists the modes the driver reports, each with its own format. This list
					// is built only from the fixed sizes above, each given SurfaceFormat.Color.
					if (commonSizes[i, 0] <= current.Width && commonSizes[i, 1] <= current.Height &&
						!(commonSizes[i, 0] == current.Width && commonSizes[i, 1] == current.Height))
						modes.Add(new DisplayMode(commonSizes[i, 0], commonSizes[i, 1], SurfaceFormat.Color));
				}
				modes.Add(current);
				modes.Sort((a, b) => a.Width != b.Width ? a.Width.CompareTo(b.Width) : a.Height.CompareTo(b.Height));
				return new DisplayModeCollection(modes);
			}
		}

		/// <summary>The stand-in renders without multisampling.</summary>
		public bool CheckDeviceMultiSampleType(DeviceType deviceType, SurfaceFormat surfaceFormat, bool isFullScreen, MultiSampleType sampleType)
		{
			// XNA asks the driver about the device type, format and full-screen case. Here the
			// other arguments are ignored and only None gives true.
			return sampleType == MultiSampleType.None;
		}
	}
}
