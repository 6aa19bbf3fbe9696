// Stand-in for XNA 3.1: the base of the readers that turn an asset's bytes into an object. A
// reader is named in the asset file (see ContentReader.cs) and made with its parameterless
// constructor.
namespace Microsoft.Xna.Framework.Content
{
	public abstract class ContentTypeReader
	{
		protected internal abstract object Read(ContentReader input, object existingInstance);
	}

	public abstract class ContentTypeReader<T> : ContentTypeReader
	{
		protected internal override object Read(ContentReader input, object existingInstance)
		{
			return Read(input, (T)existingInstance);
		}

		protected internal abstract T Read(ContentReader input, T existingInstance);
	}
}
