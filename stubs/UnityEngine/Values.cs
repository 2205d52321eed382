// Stand-in for the Unity engine: the value types (Color, vectors, Bounds) and Mathf.
using System;

namespace UnityEngine
{
    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white { get { return new Color(1, 1, 1, 1); } }
        public static Color black { get { return new Color(0, 0, 0, 1); } }

        public static Color operator *(Color x, Color y)
        {
            return new Color(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a);
        }

        public static bool operator ==(Color x, Color y)
        {
            return (Vector4)x == (Vector4)y;
        }

        public static bool operator !=(Color x, Color y)
        {
            return !(x == y);
        }

        public static implicit operator Vector4(Color c)
        {
            return new Vector4(c.r, c.g, c.b, c.a);
        }

        public override bool Equals(object other)
        {
            return other is Color && this == (Color)other;
        }

        public override int GetHashCode()
        {
            return ((Vector4)this).GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }

        public static Vector3 operator +(Vector3 p, Vector3 q)
        {
            return new Vector3(p.x + q.x, p.y + q.y, p.z + q.z);
        }

        public override string ToString()
        {
            return string.Format("({0:F2}, {1:F2}, {2:F2})", x, y, z);
        }
    }

    public struct Vector4
    {
        public float x, y, z, w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Vector4 zero { get { return new Vector4(0, 0, 0, 0); } }

        public static Vector4 Scale(Vector4 p, Vector4 q)
        {
            return new Vector4(p.x * q.x, p.y * q.y, p.z * q.z, p.w * q.w);
        }

        public static Vector4 operator +(Vector4 p, Vector4 q)
        {
            return new Vector4(p.x + q.x, p.y + q.y, p.z + q.z, p.w + q.w);
        }

        public static bool operator ==(Vector4 p, Vector4 q)
        {
            // The comparison is exact, component by component; unlike Unity, where Vector4 == also
            // treats vectors within a tiny distance as equal. Color == uses this too.
            return p.x == q.x && p.y == q.y && p.z == q.z && p.w == q.w;
        }

        public static bool operator !=(Vector4 p, Vector4 q)
        {
            return !(p == q);
        }

        public override bool Equals(object other)
        {
            return other is Vector4 && this == (Vector4)other;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(x, y, z, w);
        }

        public override string ToString()
        {
            return string.Format("({0:F2}, {1:F2}, {2:F2}, {3:F2})", x, y, z, w);
        }
    }

    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public Vector3 center { get; set; }
        public Vector3 size { get; set; }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max)
        {
            return Math.Clamp(value, min, max);
        }

        public static float Clamp01(float value)
        {
            return Math.Clamp(value, 0.0f, 1.0f);
        }

        /// <summary>
        /// Only the int overload is defined here; Unity's Mathf also has float and array forms.
        /// </summary>
        public static int Max(int a, int b)
        {
            return Math.Max(a, b);
        }
    }
}
