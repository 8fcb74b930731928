// Stands in for Microsoft.Xna.Framework.MathHelper of the XNA Framework (a renderer; this stand-in
// computes its math for real and draws nothing).
using System;

namespace Microsoft.Xna.Framework
{
	public static class MathHelper
	{
		public static float ToRadians(float degrees)
		{
			return (float)(degrees * Math.PI / 180.0);
		}
	}
}
