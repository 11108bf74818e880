// Stand-in for the Unity engine: the asset classes. Their members are added by the stand-ins
// that use them (render: Sprite, Texture, Material, Shader; ui: Font; physics-audio: AudioClip).
using System;
using System.Text;

namespace UnityEngine
{
    public partial class Sprite : Object
    {
    }

    public partial class Texture : Object
    {
    }

    public partial class Texture2D : Texture
    {
    }

    public partial class RenderTexture : Texture
    {
    }

    public partial class Material : Object
    {
    }

    public partial class Shader : Object
    {
    }

    public partial class AudioClip : Object
    {
    }

    public partial class Font : Object
    {
    }

    public partial class Mesh : Object
    {
    }

    // Text or binary data (a file in a Resources folder or an Inspector reference).
    public partial class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            m_Bytes = Encoding.UTF8.GetBytes(text ?? "");
        }

        public TextAsset(ReadOnlySpan<byte> bytes)
        {
            m_Bytes = bytes.ToArray();
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(m_Bytes); }
        }

        public byte[] bytes
        {
            get { return (byte[])m_Bytes.Clone(); }
        }

        public override string ToString()
        {
            return text;
        }
    }

    public partial class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
            Cloner.Deserialize(instance);
            return instance;
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }
    }
}
