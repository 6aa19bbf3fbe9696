// Stand-in for XNA 3.1: storage. The title's own files are those beside the exe.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
	public class StorageContainer
	{
		/// <summary>The exe's folder.</summary>
		public static string TitleLocation
		{
			get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar); }
		}
	}

	public class StorageDevice
	{
		StorageDevice()
		{
		}
	}
}
