// Stand-in for the game engine (UnityEngine): TextAsset, a text or bytes file read by Resources. The engine is a host and is not rebuilt.
using System;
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
}
