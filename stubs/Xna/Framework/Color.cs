// Stands in for Microsoft.Xna.Framework.Color of the XNA Framework (a renderer; this stand-in
// draws nothing, so a colour is only carried along). Packed into 4 bytes like the original, R in
// the lowest byte, so vertex structs keep their size. Named colours have their usual RGB values.
namespace Microsoft.Xna.Framework
{
	public struct Color
	{
		private uint m_packedValue;

		private Color(int r, int g, int b)
		{
			m_packedValue = (uint)r | (uint)g << 8 | (uint)b << 16 | 0xFF000000u;
		}

		public static Color Red { get { return new Color(255, 0, 0); } }
		public static Color Green { get { return new Color(0, 128, 0); } }
		public static Color Blue { get { return new Color(0, 0, 255); } }
		public static Color White { get { return new Color(255, 255, 255); } }
		public static Color Lavender { get { return new Color(230, 230, 250); } }
	}
}
