// Stand-in for XNA 3.1: marks how a field is serialized. The stand-in's asset files hold every
// member, with null written as an empty type name, so neither flag changes how a field is read.
using System;

namespace Microsoft.Xna.Framework.Content
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class ContentSerializerAttribute : Attribute
	{
		public bool AllowNull { get; set; }
		public bool Optional { get; set; }
	}
}
