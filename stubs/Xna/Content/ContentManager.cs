// Stands in for Microsoft.Xna.Framework.Content.ContentManager of the XNA Framework (a renderer;
// this stand-in reads no .xnb files): Load makes an empty asset of the type asked for (a SpriteFont
// without glyphs, an Effect that draws nothing), once per asset name; Unload and Dispose dispose
// and forget them.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Content
{
	public class ContentManager : IDisposable
	{
		private Dictionary<string, object> m_assets = new Dictionary<string, object>();

		public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
		{
		}

		public virtual T Load<T>(string assetName)
		{
			object asset;
			if (!m_assets.TryGetValue(assetName, out asset))
			{
				asset = Activator.CreateInstance(typeof(T), true);
				m_assets.Add(assetName, asset);
			}
			return (T)asset;
		}

		public virtual void Unload()
		{
			foreach (object asset in m_assets.Values)
			{
				if (asset is IDisposable) ((IDisposable)asset).Dispose();
			}
			m_assets.Clear();
		}

		public void Dispose()
		{
			Unload();
		}
	}
}
