// Stands in for Microsoft.Xna.Framework.BoundingFrustum of the XNA Framework (a renderer; this
// stand-in computes its math for real and draws nothing). The volume a view * projection matrix
// maps into the clip box -w <= x, y <= w, 0 <= z <= w; its six side planes are taken from the
// matrix columns. A far plane that the projection has pushed to infinity drops out of the tests.
using System;

namespace Microsoft.Xna.Framework
{
	public class BoundingFrustum
	{
		private double[] m_matrix;
		private double[][] m_planes;

		public BoundingFrustum(Matrix value)
		{
			m_matrix = value.ToArray();
			// near, far, left, right, bottom, top; each (a, b, c, d) is >= 0 inside
			m_planes = new double[][] { Side(0, 2, 1), Side(1, 2, -1), Side(1, 0, 1), Side(1, 0, -1), Side(1, 1, 1), Side(1, 1, -1) };
		}

		/// <summary>w * column 4 + s * column (j + 1), scaled to a unit normal.</summary>
		private double[] Side(double w, int j, double s)
		{
			double[] p = new double[4];
			for (int i = 0; i < 4; i++) p[i] = w * m_matrix[i * 4 + 3] + s * m_matrix[i * 4 + j];
			double n = Math.Sqrt(p[0] * p[0] + p[1] * p[1] + p[2] * p[2]);
			for (int i = 0; i < 4; i++) p[i] /= n;
			return p;
		}

		/// <summary>
		/// Disjoint when the sphere lies wholly outside one plane, Contains when it lies inside all
		/// six, otherwise Intersects.
		/// </summary>
		public ContainmentType Contains(BoundingSphere sphere)
		{
			bool cut = false;
			foreach (double[] p in m_planes)
			{
				double dist = p[0] * sphere.Center.X + p[1] * sphere.Center.Y + p[2] * sphere.Center.Z + p[3];
				if (dist < -sphere.Radius) return ContainmentType.Disjoint;
				if (dist < sphere.Radius) cut = true;
			}
			return cut ? ContainmentType.Intersects : ContainmentType.Contains;
		}

		/// <summary>
		/// The eight corners: near plane top-left, top-right, bottom-right, bottom-left, then the
		/// far plane in the same order.
		/// </summary>
		public Vector3[] GetCorners()
		{
			double[] inv = Matrix.Invert(m_matrix);
			Vector3[] corners = new Vector3[8];
			for (int i = 0; i < 8; i++)
			{
				double x = (i % 4 == 0 || i % 4 == 3) ? -1 : 1;
				double y = (i % 4 < 2) ? 1 : -1;
				corners[i] = Matrix.TransformCoordinate(x, y, i / 4, inv);
			}
			return corners;
		}
	}
}
