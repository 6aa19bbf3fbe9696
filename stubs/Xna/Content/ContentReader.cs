// Stand-in for XNA 3.1: reads one asset file. This is the stand-in's own format, not XNB; all
// numbers are little-endian and strings are BinaryWriter strings (length-prefixed UTF-8).
//
// An asset file holds one object. An object is written as a type name, then its payload:
//   - the type name is the full name of a ContentTypeReader (e.g. "PalmEngine.Rendering.ModelReader"),
//     whose Read takes the payload, or of the object's own type; an empty name is null, no payload;
//   - Texture2D: int32 width, int32 height (a blank texture); SpriteFont: float size in points;
//     Effect: nothing (an effect with no code);
//   - VertexDeclaration: int32 count, then per element int16 stream, int16 offset, strings naming
//     the VertexElementFormat, VertexElementMethod and VertexElementUsage, byte usage index;
//   - VertexBuffer: int32 size, that many bytes; IndexBuffer: string naming the IndexElementSize,
//     int32 size, that many bytes;
//   - BoundingSphere: centre, float radius; Vector3: 3 floats; Vector4: 4 floats;
//     int, float, bool, string and enums (int32) as BinaryWriter writes them;
//   - an array: int32 count, then the elements;
//   - any other type: its members, base class first, per class its public read/write properties
//     then its public fields, in declaration order.
// Inside arrays and members, values of value types are written as payload alone, and values of
// reference types as objects (type name, then payload), so they may be null or of a subclass.
// ReadExternalReference reads a string: an asset name relative to this asset's folder ("" = null).
using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
	public sealed class ContentReader : BinaryReader
	{
		internal ContentReader(ContentManager contentManager, Stream input, string assetName)
			: base(input)
		{
			ContentManager = contentManager;
			AssetName = assetName;
		}

		public ContentManager ContentManager { get; private set; }

		/// <summary>The name the asset was loaded by.</summary>
		public string AssetName { get; private set; }

		GraphicsDevice GraphicsDevice
		{
			get { return ((IGraphicsDeviceService)ContentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice; }
		}

		public T ReadObject<T>()
		{
			return (T)ReadTypedObject();
		}

		/// <summary>Loads the named asset through the content manager, so it is read once however
		/// many assets refer to it.</summary>
		public T ReadExternalReference<T>()
		{
			string name = ReadString();
			if (name.Length == 0)
				return default(T);
			return ContentManager.Load<T>(ContentManager.CleanName(AssetName + "/../" + name));
		}

		public Vector3 ReadVector3()
		{
			return new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
		}

		public Vector4 ReadVector4()
		{
			return new Vector4(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
		}

		object ReadTypedObject()
		{
			string typeName = ReadString();
			if (typeName.Length == 0)
				return null;

			Type type = FindType(typeName);
			if (typeof(ContentTypeReader).IsAssignableFrom(type))
				return ((ContentTypeReader)Activator.CreateInstance(type)).Read(this, null);
			return ReadPayload(type);
		}

		static Type FindType(string typeName)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type type = assembly.GetType(typeName);
				if (type != null)
					return type;
			}
			throw new ContentLoadException("Unknown type \"" + typeName + "\".");
		}

		object ReadPayload(Type type)
		{
			if (type == typeof(int))
				return ReadInt32();
			if (type == typeof(float))
				return ReadSingle();
			if (type == typeof(bool))
				return ReadBoolean();
			if (type == typeof(string))
				return ReadString();
			if (type.IsEnum)
				return Enum.ToObject(type, ReadInt32());
			if (type == typeof(Vector3))
				return ReadVector3();
			if (type == typeof(Vector4))
				return ReadVector4();
			if (type == typeof(BoundingSphere))
				return new BoundingSphere(ReadVector3(), ReadSingle());
			if (type == typeof(Texture2D))
				return new Texture2D(GraphicsDevice, ReadInt32(), ReadInt32());
			if (type == typeof(SpriteFont))
				return new SpriteFont(ReadSingle());
			if (type == typeof(Effect))
				return new Effect(GraphicsDevice);
			if (type == typeof(VertexDeclaration))
				return ReadVertexDeclaration();
			if (type == typeof(VertexBuffer))
			{
				VertexBuffer vertexBuffer = new VertexBuffer(GraphicsDevice, ReadInt32(), BufferUsage.None);
				vertexBuffer.SetData(ReadBytes(vertexBuffer.SizeInBytes));
				return vertexBuffer;
			}
			if (type == typeof(IndexBuffer))
			{
				IndexElementSize elementSize = (IndexElementSize)Enum.Parse(typeof(IndexElementSize), ReadString());
				IndexBuffer indexBuffer = new IndexBuffer(GraphicsDevice, ReadInt32(), BufferUsage.None, elementSize);
				indexBuffer.SetData(ReadBytes(indexBuffer.SizeInBytes));
				return indexBuffer;
			}
			if (type.IsArray)
			{
				Array array = Array.CreateInstance(type.GetElementType(), ReadInt32());
				for (int i = 0; i < array.Length; i++)
					array.SetValue(ReadMember(type.GetElementType()), i);
				return array;
			}
			return ReadMembers(type);
		}

		VertexDeclaration ReadVertexDeclaration()
		{
			VertexElement[] elements = new VertexElement[ReadInt32()];
			for (int i = 0; i < elements.Length; i++)
			{
				elements[i] = new VertexElement(ReadInt16(), ReadInt16(),
					(VertexElementFormat)Enum.Parse(typeof(VertexElementFormat), ReadString()),
					(VertexElementMethod)Enum.Parse(typeof(VertexElementMethod), ReadString()),
					(VertexElementUsage)Enum.Parse(typeof(VertexElementUsage), ReadString()),
					ReadByte());
			}
			return new VertexDeclaration(GraphicsDevice, elements);
		}

		object ReadMember(Type type)
		{
			return type.IsValueType ? ReadPayload(type) : ReadTypedObject();
		}

		/// <summary>Fills a new instance member by member; a struct is filled while boxed.</summary>
		object ReadMembers(Type type)
		{
			object instance = Activator.CreateInstance(type);
			ReadMembers(type, instance);
			return instance;
		}

		void ReadMembers(Type type, object instance)
		{
			if (type.BaseType != null && type.BaseType != typeof(object) && type.BaseType != typeof(ValueType))
				ReadMembers(type.BaseType, instance);

			const BindingFlags declared = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
			foreach (PropertyInfo property in type.GetProperties(declared))
			{
				if (property.GetGetMethod() != null && property.GetSetMethod() != null && property.GetIndexParameters().Length == 0)
					property.SetValue(instance, ReadMember(property.PropertyType), null);
			}
			foreach (FieldInfo field in type.GetFields(declared))
			{
				if (!field.IsInitOnly && !field.IsLiteral)
					field.SetValue(instance, ReadMember(field.FieldType));
			}
		}
	}
}
