// Stand-in for UnityEngine.Resources (Unity engine): loads assets from files under Resources.root.
//
// A path "A/B" (no extension, '/' separated, as in Unity) is looked up as a file under Resources.root:
//   A/B.prefab.json                               -> GameObject prefab built by PrefabLoader (format in PrefabLoader.cs)
//   A/B.txt .xml .json .bytes .csv .html .htm .yaml .fnt -> TextAsset
//   A/B.png .jpg .jpeg .tga .psd                  -> blank Texture2D placeholder
//   A/B.wav .mp3 .ogg                             -> silent AudioClip placeholder
//   A/B.anim                                      -> AnimationClip placeholder; the file may hold {"length": seconds}
// No such file: null. The same path loads the same object until Engine.Reset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly string[] s_textExtensions = { ".txt", ".xml", ".json", ".bytes", ".csv", ".html", ".htm", ".yaml", ".fnt" };
		static readonly string[] s_textureExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".psd" };
		static readonly string[] s_audioExtensions = { ".wav", ".mp3", ".ogg" };
		static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();

		/// <summary>The folder that holds the resources; by default a "Resources" folder next to the running assembly.</summary>
		public static string root = Path.Combine(AppContext.BaseDirectory, "Resources");

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object asset;
			if (!s_loaded.TryGetValue(path, out asset) || asset == null)
			{
				asset = LoadFile(path);
				if (asset == null)
				{
					return null;
				}
				s_loaded[path] = asset;
			}
			return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
		}

		/// <summary>Loaded assets stay while anything may hold them; nothing is unloaded here.</summary>
		public static void UnloadUnusedAssets()
		{
		}

		internal static void Reset()
		{
			s_loaded.Clear();
		}

		static Object LoadFile(string path)
		{
			string file = Path.Combine(root, path);
			string name = Path.GetFileName(path);
			Object asset = null;
			if (File.Exists(file + ".prefab.json"))
			{
				asset = PrefabLoader.Load(File.ReadAllText(file + ".prefab.json"));
			}
			else if (Find(file, s_textExtensions) is string text)
			{
				asset = new TextAsset(File.ReadAllBytes(text));
			}
			else if (Find(file, s_textureExtensions) != null)
			{
				asset = new Texture2D();
			}
			else if (Find(file, s_audioExtensions) != null)
			{
				asset = new AudioClip();
			}
			else if (File.Exists(file + ".anim"))
			{
				AnimationClip clip = new AnimationClip();
				string json = File.ReadAllText(file + ".anim").Trim();
				if (json.Length > 0)
				{
					clip.length = JsonDocument.Parse(json).RootElement.GetProperty("length").GetSingle();
				}
				asset = clip;
			}
			if (asset != null && !(asset is GameObject))
			{
				asset.name = name;
			}
			return asset;
		}

		static string Find(string file, string[] extensions)
		{
			foreach (string ext in extensions)
			{
				if (File.Exists(file + ext))
				{
					return file + ext;
				}
			}
			return null;
		}
	}
}
