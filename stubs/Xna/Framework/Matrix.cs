// Stands in for Microsoft.Xna.Framework.Matrix of the XNA Framework (a renderer; this stand-in
// computes its math for real and draws nothing). XNA conventions: right-handed coordinates, row
// vectors (v' = v * M, so A * B applies A first), translation in row 4 (M41, M42, M43), and a view
// that looks down -Z. Products and the inverse are worked in double and stored as float.
using System;

namespace Microsoft.Xna.Framework
{
	public struct Matrix
	{
		public float M11, M12, M13, M14;
		public float M21, M22, M23, M24;
		public float M31, M32, M33, M34;
		public float M41, M42, M43, M44;

		public static Matrix Identity
		{
			get { return FromArray(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 }); }
		}

		/// <summary>Row 4: M41, M42, M43.</summary>
		public Vector3 Translation
		{
			get { return new Vector3(M41, M42, M43); }
			set { M41 = value.X; M42 = value.Y; M43 = value.Z; }
		}

		public static Matrix CreateTranslation(Vector3 position)
		{
			Matrix m = Identity;
			m.Translation = position;
			return m;
		}

		/// <summary>Turns Y toward Z: (0, 1, 0) becomes (0, cos, sin).</summary>
		public static Matrix CreateRotationX(float radians)
		{
			double c = Math.Cos(radians), s = Math.Sin(radians);
			return FromArray(new double[] { 1, 0, 0, 0, 0, c, s, 0, 0, -s, c, 0, 0, 0, 0, 1 });
		}

		/// <summary>Turns Z toward X: (0, 0, 1) becomes (sin, 0, cos).</summary>
		public static Matrix CreateRotationY(float radians)
		{
			double c = Math.Cos(radians), s = Math.Sin(radians);
			return FromArray(new double[] { c, 0, -s, 0, 0, 1, 0, 0, s, 0, c, 0, 0, 0, 0, 1 });
		}

		/// <summary>Turns X toward Y: (1, 0, 0) becomes (cos, sin, 0).</summary>
		public static Matrix CreateRotationZ(float radians)
		{
			double c = Math.Cos(radians), s = Math.Sin(radians);
			return FromArray(new double[] { c, s, 0, 0, -s, c, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });
		}

		/// <summary>
		/// View matrix: the camera sits at the origin looking down -Z with up along +Y. An up vector
		/// parallel to the line of sight gives NaN.
		/// </summary>
		public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
		{
			Vector3 z = Vector3.Normalize(cameraPosition - cameraTarget);
			Vector3 x = Vector3.Normalize(Vector3.Cross(cameraUpVector, z));
			Vector3 y = Vector3.Cross(z, x);
			return FromArray(new double[] {
				x.X, y.X, z.X, 0,
				x.Y, y.Y, z.Y, 0,
				x.Z, y.Z, z.Z, 0,
				-Vector3.Dot(x, cameraPosition), -Vector3.Dot(y, cameraPosition), -Vector3.Dot(z, cameraPosition), 1 });
		}

		/// <summary>
		/// Projection onto x, y in [-1, 1] and z / w in [0, 1] from the near to the far plane;
		/// fieldOfView is the vertical angle in radians, aspectRatio is width / height.
		/// </summary>
		public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
		{
			double yScale = 1.0 / Math.Tan(fieldOfView / 2.0);
			double depth = (double)nearPlaneDistance - farPlaneDistance;
			return FromArray(new double[] {
				yScale / aspectRatio, 0, 0, 0,
				0, yScale, 0, 0,
				0, 0, farPlaneDistance / depth, -1,
				0, 0, (double)nearPlaneDistance * farPlaneDistance / depth, 0 });
		}

		/// <summary>Gauss-Jordan with partial pivoting; a singular matrix gives NaN or infinity.</summary>
		public static Matrix Invert(Matrix matrix)
		{
			return FromArray(Invert(matrix.ToArray()));
		}

		public static Matrix operator *(Matrix a, Matrix b)
		{
			return FromArray(Multiply(a.ToArray(), b.ToArray()));
		}

		internal double[] ToArray()
		{
			return new double[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };
		}

		internal static Matrix FromArray(double[] m)
		{
			Matrix r;
			r.M11 = (float)m[0]; r.M12 = (float)m[1]; r.M13 = (float)m[2]; r.M14 = (float)m[3];
			r.M21 = (float)m[4]; r.M22 = (float)m[5]; r.M23 = (float)m[6]; r.M24 = (float)m[7];
			r.M31 = (float)m[8]; r.M32 = (float)m[9]; r.M33 = (float)m[10]; r.M34 = (float)m[11];
			r.M41 = (float)m[12]; r.M42 = (float)m[13]; r.M43 = (float)m[14]; r.M44 = (float)m[15];
			return r;
		}

		/// <summary>Row-major 4 x 4 product a * b.</summary>
		internal static double[] Multiply(double[] a, double[] b)
		{
			double[] r = new double[16];
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
					for (int k = 0; k < 4; k++)
						r[i * 4 + j] += a[i * 4 + k] * b[k * 4 + j];
			return r;
		}

		/// <summary>(x, y, z, 1) * m, divided by the resulting w.</summary>
		internal static Vector3 TransformCoordinate(double x, double y, double z, double[] m)
		{
			double w = x * m[3] + y * m[7] + z * m[11] + m[15];
			return new Vector3(
				(float)((x * m[0] + y * m[4] + z * m[8] + m[12]) / w),
				(float)((x * m[1] + y * m[5] + z * m[9] + m[13]) / w),
				(float)((x * m[2] + y * m[6] + z * m[10] + m[14]) / w));
		}

		internal static double[] Invert(double[] m)
		{
			double[] a = (double[])m.Clone();
			double[] r = Identity.ToArray();
			for (int col = 0; col < 4; col++)
			{
				int pivot = col;
				for (int row = col + 1; row < 4; row++)
					if (Math.Abs(a[row * 4 + col]) > Math.Abs(a[pivot * 4 + col])) pivot = row;
				for (int k = 0; k < 4; k++)
				{
					double t = a[col * 4 + k]; a[col * 4 + k] = a[pivot * 4 + k]; a[pivot * 4 + k] = t;
					t = r[col * 4 + k]; r[col * 4 + k] = r[pivot * 4 + k]; r[pivot * 4 + k] = t;
				}
				double p = a[col * 4 + col];
				for (int k = 0; k < 4; k++) { a[col * 4 + k] /= p; r[col * 4 + k] /= p; }
				for (int row = 0; row < 4; row++)
				{
					if (row == col) continue;
					double f = a[row * 4 + col];
					for (int k = 0; k < 4; k++) { a[row * 4 + k] -= f * a[col * 4 + k]; r[row * 4 + k] -= f * r[col * 4 + k]; }
				}
			}
			return r;
		}
	}
}
