// Stand-in for XNA 3.1: Curve, CurveKey and CurveKeyCollection (smooth keys, constant before and after the ends).
using System.Collections.Generic;

namespace Microsoft.Xna.Framework
{
	public class CurveKey
	{
		public CurveKey(float position, float value)
		{
			Position = position;
			Value = value;
		}

		// Tangents are 0, as XNA gives a key made this way.
		public float Position { get; }
		public float Value { get; }
	}

	/// <summary>Keys kept in order of position; a key at an existing position goes after it.</summary>
	public class CurveKeyCollection
	{
		readonly List<CurveKey> keys = new List<CurveKey>();

		public int Count
		{
			get { return keys.Count; }
		}

		public CurveKey this[int index]
		{
			get { return keys[index]; }
		}

		public void Add(CurveKey item)
		{
			int i = keys.Count;
			while (i > 0 && keys[i - 1].Position > item.Position)
				i--;
			keys.Insert(i, item);
		}

		public void Clear()
		{
			keys.Clear();
		}
	}

	public class Curve
	{
		readonly CurveKeyCollection keys = new CurveKeyCollection();

		public CurveKeyCollection Keys
		{
			get { return keys; }
		}

		/// <summary>Hermite (zero tangents) between the keys around position; the end values outside them;
		/// 0 with no keys.</summary>
		public float Evaluate(float position)
		{
			if (keys.Count == 0)
				return 0f;
			CurveKey first = keys[0];
			CurveKey last = keys[keys.Count - 1];
			if (position <= first.Position)
				return first.Value;
			if (position >= last.Position)
				return last.Value;

			int i = 1;
			while (keys[i].Position < position)
				i++;
			CurveKey k0 = keys[i - 1];
			CurveKey k1 = keys[i];
			float t = (position - k0.Position) / (k1.Position - k0.Position);
			float t2 = t * t;
			float t3 = t2 * t;
			return (2f * t3 - 3f * t2 + 1f) * k0.Value + (3f * t2 - 2f * t3) * k1.Value;
		}
	}
}
