// Stand-in for the Unity engine: shaders, materials, renderers, fonts, text meshes, GUI measures and
// gizmos. Nothing is drawn. GUIStyle.CalcSize is the stand-in's own measure: every character is half the
// font size wide and a line is the font size high. Gizmos.DrawCube keeps the last cube drawn.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public class Shader : Object
    {
        private Shader(string name)
        {
            this.name = name;
        }

        // only where a .shader file under Resources declares Shader "name", else null as for a shader
        // left out of the build
        public static Shader Find(string name)
        {
            if (!Directory.Exists(Resources.s_root))
                return null;
            Regex declaration = new Regex("^\\s*Shader\\s+\"" + Regex.Escape(name) + "\"");
            foreach (string file in Directory.GetFiles(Resources.s_root, "*.shader", SearchOption.AllDirectories))
                if (declaration.IsMatch(File.ReadAllText(file)))
                    return new Shader(name);
            return null;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Vector4> m_vectors;
        private readonly Dictionary<string, float> m_floats;

        public Material(Shader shader)
        {
            this.shader = shader;
            m_vectors = new Dictionary<string, Vector4>();
            m_floats = new Dictionary<string, float>();
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            m_vectors = new Dictionary<string, Vector4>(source.m_vectors);
            m_floats = new Dictionary<string, float>(source.m_floats);
        }

        public Shader shader { get; set; }
        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public void SetColor(string propertyName, Color value)
        {
            m_vectors[propertyName] = value;
        }

        public Color GetColor(string propertyName)
        {
            Vector4 v = GetVector(propertyName);
            return new Color(v.x, v.y, v.z, v.w);
        }

        public void SetVector(string propertyName, Vector4 value)
        {
            m_vectors[propertyName] = value;
        }

        public Vector4 GetVector(string propertyName)
        {
            Vector4 value;
            m_vectors.TryGetValue(propertyName, out value);
            return value;
        }

        public void SetFloat(string propertyName, float value)
        {
            m_floats[propertyName] = value;
        }

        public float GetFloat(string propertyName)
        {
            float value;
            m_floats.TryGetValue(propertyName, out value);
            return value;
        }
    }

    public class Renderer : Component
    {
        /// <summary>
        /// The getter returns the assigned object itself, unlike Unity, where renderer.material
        /// makes a per-renderer copy on first access; here a text renderer shares the font's
        /// material.
        /// </summary>
        public Material material { get; set; }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Font : Object
    {
        public Font(string name)
        {
            this.name = name;
            material = new Material((Shader)null) { name = name };
        }

        public Material material { get; set; }
    }

    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic,
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight,
    }

    public class TextMesh : Component
    {
        public string text { get; set; }
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor anchor { get; set; }
    }

    public class GUIContent
    {
        public GUIContent(string text)
        {
            this.text = text;
        }

        public string text { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            font = other.font;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
        }

        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }

        public Vector2 CalcSize(GUIContent content)
        {
            return new Vector2(content.text.Length * fontSize / 2.0f, fontSize);
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static Bounds lastCube { get; private set; }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
            lastCube = new Bounds(center, size);
        }
    }
}
