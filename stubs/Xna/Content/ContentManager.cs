// Stand-in for XNA 3.1: the content manager. It reads the stand-in's own asset files (not XNB; the
// layout is described in ContentReader.cs) from <exe folder>/<RootDirectory>/<asset name>, with
// backslashes or slashes in the name, and keeps each loaded asset by name.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Xna.Framework.Content
{
	public class ContentManager
	{
		readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

		public ContentManager(IServiceProvider serviceProvider)
		{
			ServiceProvider = serviceProvider;
			RootDirectory = "";
		}

		public IServiceProvider ServiceProvider { get; private set; }

		/// <summary>Relative to the exe's folder, or an absolute path.</summary>
		public string RootDirectory { get; set; }

		/// <summary>The first load of a name reads its file; later loads of that name, spelt with
		/// either separator, return the same object.</summary>
		public virtual T Load<T>(string assetName)
		{
			string key = CleanName(assetName);
			object asset;
			if (loaded.TryGetValue(key, out asset))
				return (T)asset;

			string path = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, RootDirectory), key);
			if (!File.Exists(path))
				throw new ContentLoadException("Error loading \"" + assetName + "\". File not found.");

			using (FileStream stream = File.OpenRead(path))
			using (ContentReader reader = new ContentReader(this, stream, assetName))
				asset = reader.ReadObject<T>();
			loaded[key] = asset;
			return (T)asset;
		}

		/// <summary>Joins the name's parts with '/', dropping "." parts and folding ".." into the part
		/// before it: "Models\Shaders\..\Textures\sky" gives "Models/Textures/sky".</summary>
		internal static string CleanName(string assetName)
		{
			List<string> parts = new List<string>();
			foreach (string part in assetName.Split('\\', '/'))
			{
				if (part.Length == 0 || part == ".")
					continue;
				if (part == ".." && parts.Count > 0 && parts[parts.Count - 1] != "..")
					parts.RemoveAt(parts.Count - 1);
				else
					parts.Add(part);
			}
			return string.Join("/", parts);
		}
	}

	public class ContentLoadException : Exception
	{
		public ContentLoadException(string message)
			: base(message)
		{
		}
	}
}
