using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SortHeim
{
	// Sprite lookup used by the sort buttons. The vanilla "Encumbered" status effect supplies the
	// weight icon, so it tracks the game; the rest come from PNGs embedded in the DLL, loaded lazily
	// and cached.
	internal static class Icons
	{
		private static readonly Dictionary<string, Sprite> Embedded = new Dictionary<string, Sprite>();

		// Resolved at call time because ObjectDB may not exist yet when the GUI is built.
		public static Sprite Encumbered
		{
			get
			{
				ObjectDB db = ObjectDB.instance;
				if (db == null) return null;
				StatusEffect effect = db.GetStatusEffect(SEMan.s_statusEffectEncumbered);
				return effect != null ? effect.m_icon : null;
			}
		}

		public static Sprite Scale => LoadEmbedded("scale.png");
		public static Sprite Type => LoadEmbedded("type.png");
		public static Sprite Gem => LoadEmbedded("gem.png");

		private static Sprite LoadEmbedded(string name)
		{
			if (Embedded.TryGetValue(name, out Sprite cached) && cached != null) return cached;

			using Stream stream = typeof(Icons).Assembly.GetManifestResourceStream("SortHeim." + name);
			if (stream == null)
			{
				SortHeimPlugin.Log.LogWarning("Missing embedded icon " + name);
				return null;
			}

			var bytes = new byte[(int)stream.Length];
			stream.Read(bytes, 0, bytes.Length);

			// Unity decodes the PNG natively; 2x2 is the throwaway size LoadImage resizes.
			var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
			ImageConversion.LoadImage(texture, bytes);
			texture.filterMode = FilterMode.Bilinear;

			var sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
			Embedded[name] = sprite;
			return sprite;
		}
	}
}
