// Stand-in for XNA 3.1: effects with no shader code. They keep the parameter values set on them;
// any parameter name, technique or pass asked for is answered (made on first use).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
	public enum CompilerOptions { None = 0 }

	public enum TargetPlatform { Windows, Xbox360 }

	public class EffectPool
	{
	}

	public struct CompiledEffect
	{
		readonly byte[] code;

		internal CompiledEffect(byte[] code)
		{
			this.code = code;
		}

		public byte[] GetEffectCode()
		{
			return code;
		}
	}

	public class Effect : GraphicsResource
	{
		internal Effect(GraphicsDevice graphicsDevice)
		{
			GraphicsDevice = graphicsDevice;
			Parameters = new EffectParameterCollection();
			Techniques = new EffectTechniqueCollection();
			Techniques.Add(new EffectTechnique("Default"));
			CurrentTechnique = Techniques[0];
		}

		/// <summary>
		/// The code, options and pool are ignored. Every effect gets one technique named "Default"
		/// with one pass and no parameters, where XNA takes all of these from the compiled code.
		/// </summary>
		public Effect(GraphicsDevice graphicsDevice, byte[] effectCode, CompilerOptions options, EffectPool pool)
			: this(graphicsDevice)
		{
		}

		protected Effect(GraphicsDevice graphicsDevice, Effect cloneSource)
			: this(graphicsDevice)
		{
			Parameters.CopyFrom(cloneSource.Parameters);
		}

		/// <summary>There is no shader compiler here: the result holds no code.</summary>
		public static CompiledEffect CompileEffectFromSource(string effectFileSource, CompilerMacro[] preprocessorDefines,
			CompilerIncludeHandler includeHandler, CompilerOptions options, TargetPlatform platform)
		{
			return new CompiledEffect(new byte[0]);
		}

		public EffectParameterCollection Parameters { get; private set; }
		public EffectTechniqueCollection Techniques { get; private set; }
		public EffectTechnique CurrentTechnique { get; set; }

		public virtual Effect Clone(GraphicsDevice device)
		{
			return new Effect(device, this);
		}

		/// <summary>
		/// This, End and CommitChanges do nothing, because no device state is set from the stored
		/// parameter values.
		/// </summary>
		public void Begin()
		{
		}

		public void End()
		{
		}

		public void CommitChanges()
		{
		}
	}

	public struct CompilerMacro
	{
		public string Name;
		public string Definition;
	}

	public abstract class CompilerIncludeHandler
	{
	}

	public class EffectParameter
	{
		EffectParameterCollection elements, structureMembers;

		internal EffectParameter(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		/// <summary>The last value set, as given.</summary>
		internal object Value;

		public EffectParameterCollection Elements
		{
			get { return elements ?? (elements = new EffectParameterCollection()); }
		}

		public EffectParameterCollection StructureMembers
		{
			get { return structureMembers ?? (structureMembers = new EffectParameterCollection()); }
		}

		/// <summary>
		/// Any value is stored whatever the parameter's type. XNA throws on a value that doesn't
		/// match the parameter's type.
		/// </summary>
		public void SetValue(bool value) { Value = value; }
		public void SetValue(int value) { Value = value; }
		public void SetValue(float value) { Value = value; }
		public void SetValue(float[] value) { Value = value.Clone(); }
		public void SetValue(Vector2 value) { Value = value; }
		public void SetValue(Vector2[] value) { Value = value.Clone(); }
		public void SetValue(Vector3 value) { Value = value; }
		public void SetValue(Vector4 value) { Value = value; }
		public void SetValue(Matrix value) { Value = value; }
		public void SetValue(Matrix[] value) { Value = value.Clone(); }
		public void SetValue(Texture value) { Value = value; }

		internal EffectParameter Copy()
		{
			EffectParameter copy = new EffectParameter(Name);
			copy.Value = Value is Array array ? array.Clone() : Value;
			if (elements != null)
				copy.Elements.CopyFrom(elements);
			if (structureMembers != null)
				copy.StructureMembers.CopyFrom(structureMembers);
			return copy;
		}
	}

	/// <summary>Parameters by name or position; one asked for that is not there yet is made.</summary>
	public class EffectParameterCollection : IEnumerable<EffectParameter>
	{
		readonly List<EffectParameter> list = new List<EffectParameter>();

		internal EffectParameterCollection()
		{
		}

		public int Count { get { return list.Count; } }

		public EffectParameter this[int index]
		{
			get
			{
				while (list.Count <= index)
					list.Add(new EffectParameter(list.Count.ToString()));
				return list[index];
			}
		}

		public EffectParameter this[string name]
		{
			get
			{
				// XNA gives null for a name the effect lacks, but here the name is added with no
				// value.
				EffectParameter parameter = list.Find(p => p.Name == name);
				if (parameter == null)
				{
					parameter = new EffectParameter(name);
					list.Add(parameter);
				}
				return parameter;
			}
		}

		internal void CopyFrom(EffectParameterCollection source)
		{
			list.Clear();
			foreach (EffectParameter parameter in source.list)
				list.Add(parameter.Copy());
		}

		public IEnumerator<EffectParameter> GetEnumerator() { return list.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return list.GetEnumerator(); }
	}

	public class EffectTechnique
	{
		internal EffectTechnique(string name)
		{
			Name = name;
			Passes = new EffectPassCollection();
			Passes.Add(new EffectPass());
		}

		public string Name { get; private set; }
		public EffectPassCollection Passes { get; private set; }
	}

	public class EffectPass
	{
		internal EffectPass()
		{
		}

		public void Begin()
		{
		}

		public void End()
		{
		}
	}

	/// <summary>Techniques by position or by name; one asked for that is not there yet is made.</summary>
	public class EffectTechniqueCollection : IEnumerable<EffectTechnique>
	{
		readonly List<EffectTechnique> list = new List<EffectTechnique>();

		internal EffectTechniqueCollection()
		{
		}

		internal void Add(EffectTechnique technique)
		{
			list.Add(technique);
		}

		public int Count { get { return list.Count; } }

		public EffectTechnique this[int index]
		{
			get
			{
				// XNA throws for an index past the end. Here the list is padded instead: index 2
				// on an empty collection adds techniques named "0", "1" and "2".
				while (list.Count <= index)
					list.Add(new EffectTechnique(list.Count.ToString()));
				return list[index];
			}
		}

		public EffectTechnique this[string name]
		{
			get
			{
				EffectTechnique technique = list.Find(t => t.Name == name);
				if (technique == null)
				{
					technique = new EffectTechnique(name);
					list.Add(technique);
				}
				return technique;
			}
		}

		public IEnumerator<EffectTechnique> GetEnumerator() { return list.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return list.GetEnumerator(); }
	}

	public class EffectPassCollection : IEnumerable<EffectPass>
	{
		readonly List<EffectPass> list = new List<EffectPass>();

		internal EffectPassCollection()
		{
		}

		internal void Add(EffectPass pass)
		{
			list.Add(pass);
		}

		public int Count { get { return list.Count; } }

		public EffectPass this[int index]
		{
			get
			{
				while (list.Count <= index)
					list.Add(new EffectPass());
				return list[index];
			}
		}

		public IEnumerator<EffectPass> GetEnumerator() { return list.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return list.GetEnumerator(); }
	}

	public class BasicEffect : Effect
	{
		public BasicEffect(GraphicsDevice device, EffectPool effectPool)
			: base(device)
		{
		}

		public bool VertexColorEnabled { get; set; }
	}
}
