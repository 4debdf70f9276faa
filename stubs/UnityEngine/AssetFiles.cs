// Stand-in for the game engine (UnityEngine): reading placeholder asset files (PNG images, text) for Resources. The engine is a host and is not rebuilt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        byte[] _bytes = new byte[0];
        public byte[] bytes { get { return _bytes; } }
        public string text { get { return Encoding.UTF8.GetString(_bytes); } }

        internal static TextAsset FromFile(string file)
        {
            var b = File.ReadAllBytes(file);
            var skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
            var a = new TextAsset { _bytes = new byte[b.Length - skip] };
            Array.Copy(b, skip, a._bytes, 0, a._bytes.Length);
            return a;
        }
    }

    static class AssetFiles
    {
        // An image file loads as a texture, or as a sprite over the whole texture when a sprite is asked for.
        static Object Image(string file, Type asked)
        {
            var tex = new Texture2D(2, 2);
            if (!tex.LoadImage(File.ReadAllBytes(file))) return null;
            tex.name = Path.GetFileNameWithoutExtension(file);
            if (asked != typeof(Sprite)) return tex;
            return new Sprite { texture = tex, rect = new Rect(0f, 0f, tex.width, tex.height), name = tex.name };
        }

        internal static void Register(Dictionary<string, Func<string, Type, Object>> loaders)
        {
            loaders[".png"] = Image;
            foreach (var ext in new[] { ".txt", ".csv", ".bytes", ".xml" })
                loaders[ext] = (file, asked) => TextAsset.FromFile(file);
        }
    }
}
