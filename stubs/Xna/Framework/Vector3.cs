// Stands in for Microsoft.Xna.Framework.Vector3 of the XNA Framework (a renderer; this stand-in
// computes its math for real and draws nothing). XNA conventions: right-handed coordinates, and a
// vector is a row vector multiplied on the left of a Matrix (see Matrix.cs).
using System;

namespace Microsoft.Xna.Framework
{
	public struct Vector3
	{
		public float X;
		public float Y;
		public float Z;

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public static Vector3 Zero { get { return new Vector3(); } }

		public float Length()
		{
			return (float)Math.Sqrt((double)X * X + (double)Y * Y + (double)Z * Z);
		}

		/// <summary>Scales to length 1; a zero vector becomes NaN.</summary>
		public void Normalize()
		{
			this = Normalize(this);
		}

		public static Vector3 Normalize(Vector3 value)
		{
			double length = Math.Sqrt((double)value.X * value.X + (double)value.Y * value.Y + (double)value.Z * value.Z);
			return new Vector3((float)(value.X / length), (float)(value.Y / length), (float)(value.Z / length));
		}

		public static float Dot(Vector3 a, Vector3 b)
		{
			return (float)((double)a.X * b.X + (double)a.Y * b.Y + (double)a.Z * b.Z);
		}

		public static Vector3 Cross(Vector3 a, Vector3 b)
		{
			return new Vector3(
				(float)((double)a.Y * b.Z - (double)a.Z * b.Y),
				(float)((double)a.Z * b.X - (double)a.X * b.Z),
				(float)((double)a.X * b.Y - (double)a.Y * b.X));
		}

		public static float Distance(Vector3 a, Vector3 b)
		{
			return (a - b).Length();
		}

		/// <summary>position * matrix, with w = 1 and no division by the resulting w.</summary>
		public static Vector3 Transform(Vector3 position, Matrix matrix)
		{
			double[] m = matrix.ToArray();
			double x = position.X, y = position.Y, z = position.Z;
			return new Vector3(
				(float)(x * m[0] + y * m[4] + z * m[8] + m[12]),
				(float)(x * m[1] + y * m[5] + z * m[9] + m[13]),
				(float)(x * m[2] + y * m[6] + z * m[10] + m[14]));
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		public static Vector3 operator *(Vector3 value, float scale)
		{
			return new Vector3(value.X * scale, value.Y * scale, value.Z * scale);
		}

		public static Vector3 operator *(float scale, Vector3 value)
		{
			return value * scale;
		}
	}
}
