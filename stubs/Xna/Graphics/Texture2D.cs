// Stands in for Microsoft.Xna.Framework.Graphics.Texture2D of the XNA Framework (a renderer; this
// stand-in draws nothing): FromStream decodes the image for real and keeps its size.
using System.IO;

namespace Microsoft.Xna.Framework.Graphics
{
	public class Texture2D : Texture
	{
		private Texture2D(int width, int height)
		{
			Width = width;
			Height = height;
		}

		public int Width { get; private set; }
		public int Height { get; private set; }

		/// <summary>
		/// Decodes a PNG, BMP, JPEG or GIF image. A seekable stream is read from its start: callers
		/// hand over the stream they have just written the image into.
		/// </summary>
		public static Texture2D FromStream(GraphicsDevice graphicsDevice, Stream stream)
		{
			if (stream.CanSeek) stream.Seek(0, SeekOrigin.Begin);
			using (System.Drawing.Image image = System.Drawing.Image.FromStream(stream))
			{
				return new Texture2D(image.Width, image.Height);
			}
		}
	}
}
