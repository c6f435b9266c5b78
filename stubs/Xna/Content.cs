// Stand-in for XNA 4 (Microsoft.Xna.Framework.Content.ContentManager): see README.md
// The game's art, fonts, shaders and sounds are not part of the project, so Load hands back a blank placeholder
// for any asset name: a 64x64 blank (white) Texture2D, which SpriteBatch draws as an outline, a placeholder
// SpriteFont, an Effect that does nothing, a silent SoundEffect or Song. One asset per name (case, '\' and '/'
// not told apart) until Unload, which disposes the assets that can be disposed.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Microsoft.Xna.Framework.Content
{
	public class ContentManager
	{
		private const int PlaceholderTextureSize = 64;

		private readonly Game game;
		private readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

		internal ContentManager(Game game)
		{
			this.game = game;
			RootDirectory = string.Empty;
		}

		public string RootDirectory { get; set; }

		public T Load<T>(string assetName)
		{
			if (string.IsNullOrEmpty(assetName))
				throw new ArgumentNullException("assetName");
			string key = assetName.Replace('\\', '/').ToLowerInvariant();
			object asset;
			if (!loaded.TryGetValue(key, out asset) || !(asset is T))
			{
				asset = MakePlaceholder(typeof(T), assetName);
				loaded[key] = asset;
			}
			return (T)asset;
		}

		public void Unload()
		{
			foreach (object asset in loaded.Values)
			{
				IDisposable disposable = asset as IDisposable;
				if (disposable != null)
					disposable.Dispose();
			}
			loaded.Clear();
		}

		private object MakePlaceholder(Type type, string assetName)
		{
			if (type == typeof(Texture2D))
				return new Texture2D(GraphicsDevice(), PlaceholderTextureSize, PlaceholderTextureSize);
			if (type == typeof(SpriteFont))
				return new SpriteFont(assetName);
			if (type == typeof(Effect))
				return new Effect(GraphicsDevice());
			if (type == typeof(SoundEffect))
				return new SoundEffect(assetName);
			if (type == typeof(Song))
				return new Song(assetName);
			throw new NotSupportedException("The XNA stand-in has no placeholder for " + type.Name + " (asset " + assetName + ").");
		}

		private GraphicsDevice GraphicsDevice()
		{
			GraphicsDevice device = game.GraphicsDevice;
			if (device == null)
				throw new InvalidOperationException("No GraphicsDevice: make a GraphicsDeviceManager first.");
			return device;
		}
	}
}
