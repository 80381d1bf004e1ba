// Stand-in for UnityEngine's value types (Color, Color32, Rect, Bounds, LayerMask, AnimationCurve, Gradient, Random): real math.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public partial struct Color : IEquatable<Color>
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public static Color white => new Color(1, 1, 1, 1);
        public static Color black => new Color(0, 0, 0, 1);
        public static Color red => new Color(1, 0, 0, 1);
        public static Color green => new Color(0, 1, 0, 1);
        public static Color blue => new Color(0, 0, 1, 1);
        public static Color yellow => new Color(1f, 0.92156863f, 0.015686275f, 1f);
        public static Color magenta => new Color(1, 0, 1, 1);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1);
        public static Color clear => new Color(0, 0, 0, 0);
        public static Color Lerp(Color x, Color y, float t) => LerpUnclamped(x, y, Mathf.Clamp01(t));
        public static Color LerpUnclamped(Color x, Color y, float t) => new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        public static Color HSVToRGB(float H, float S, float V) => HSVToRGB(H, S, V, true);
        public static Color HSVToRGB(float H, float S, float V, bool hdr)
        {
            if (S == 0f) return new Color(V, V, V, 1f);
            if (V == 0f) return new Color(0, 0, 0, 1f);
            float h = (H - Mathf.Floor(H)) * 6f;
            int i = (int)Math.Floor(h);
            float f = h - i, p = V * (1 - S), q = V * (1 - S * f), t = V * (1 - S * (1 - f));
            Color c;
            switch (i % 6)
            {
                case 0: c = new Color(V, t, p); break;
                case 1: c = new Color(q, V, p); break;
                case 2: c = new Color(p, V, t); break;
                case 3: c = new Color(p, q, V); break;
                case 4: c = new Color(t, p, V); break;
                default: c = new Color(V, p, q); break;
            }
            if (!hdr) { c.r = Mathf.Clamp01(c.r); c.g = Mathf.Clamp01(c.g); c.b = Mathf.Clamp01(c.b); }
            return c;
        }
        public static Color operator +(Color x, Color y) => new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a);
        public static Color operator -(Color x, Color y) => new Color(x.r - y.r, x.g - y.g, x.b - y.b, x.a - y.a);
        public static Color operator *(Color x, Color y) => new Color(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a);
        public static Color operator *(Color x, float f) => new Color(x.r * f, x.g * f, x.b * f, x.a * f);
        public static Color operator *(float f, Color x) => x * f;
        public static Color operator /(Color x, float f) => new Color(x.r / f, x.g / f, x.b / f, x.a / f);
        public static bool operator ==(Color x, Color y) => (x.r - y.r) * (x.r - y.r) + (x.g - y.g) * (x.g - y.g) + (x.b - y.b) * (x.b - y.b) + (x.a - y.a) * (x.a - y.a) < 9.99999944E-11f;
        public static bool operator !=(Color x, Color y) => !(x == y);
        public static implicit operator Vector4(Color c) => new Vector4(c.r, c.g, c.b, c.a);
        public static implicit operator Color(Vector4 v) => new Color(v.x, v.y, v.z, v.w);
        public bool Equals(Color o) => r.Equals(o.r) && g.Equals(o.g) && b.Equals(o.b) && a.Equals(o.a);
        public override bool Equals(object o) => o is Color c && Equals(c);
        public override int GetHashCode() => r.GetHashCode() ^ (g.GetHashCode() << 2) ^ (b.GetHashCode() >> 2) ^ (a.GetHashCode() >> 1);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    [Serializable]
    public partial struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        static byte B(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);
        public static implicit operator Color32(Color c) => new Color32(B(c.r), B(c.g), B(c.b), B(c.a));
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        public override string ToString() => "RGBA(" + r + ", " + g + ", " + b + ", " + a + ")";
    }

    [Serializable]
    public partial struct Rect : IEquatable<Rect>
    {
        float m_X, m_Y, m_Width, m_Height;
        public Rect(float x, float y, float width, float height) { m_X = x; m_Y = y; m_Width = width; m_Height = height; }
        public float x { get => m_X; set => m_X = value; }
        public float y { get => m_Y; set => m_Y = value; }
        public float width { get => m_Width; set => m_Width = value; }
        public float height { get => m_Height; set => m_Height = value; }
        public Vector2 position { get => new Vector2(m_X, m_Y); set { m_X = value.x; m_Y = value.y; } }
        public Vector2 size { get => new Vector2(m_Width, m_Height); set { m_Width = value.x; m_Height = value.y; } }
        public float xMin { get => Math.Min(m_X, m_X + m_Width); set { float old = xMax; m_X = value; m_Width = old - m_X; } }
        public float yMin { get => Math.Min(m_Y, m_Y + m_Height); set { float old = yMax; m_Y = value; m_Height = old - m_Y; } }
        public float xMax { get => Math.Max(m_X, m_X + m_Width); set => m_Width = value - m_X; }
        public float yMax { get => Math.Max(m_Y, m_Y + m_Height); set => m_Height = value - m_Y; }
        public bool Contains(Vector2 p) => p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;
        public static bool operator ==(Rect a, Rect b) => a.m_X == b.m_X && a.m_Y == b.m_Y && a.m_Width == b.m_Width && a.m_Height == b.m_Height;
        public static bool operator !=(Rect a, Rect b) => !(a == b);
        public bool Equals(Rect o) => this == o;
        public override bool Equals(object o) => o is Rect r && this == r;
        public override int GetHashCode() => m_X.GetHashCode() ^ (m_Width.GetHashCode() << 2) ^ (m_Y.GetHashCode() >> 2) ^ (m_Height.GetHashCode() >> 1);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", m_X, m_Y, m_Width, m_Height);
    }

    [Serializable]
    public partial struct Bounds
    {
        Vector3 m_Center, m_Extents;
        public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Extents * 2f; set => m_Extents = value * 0.5f; }
        public Vector3 extents { get => m_Extents; set => m_Extents = value; }
        public Vector3 min { get => m_Center - m_Extents; set => SetMinMax(value, max); }
        public Vector3 max { get => m_Center + m_Extents; set => SetMinMax(min, value); }
        public void SetMinMax(Vector3 min, Vector3 max) { m_Extents = (max - min) * 0.5f; m_Center = min + m_Extents; }
        public void Encapsulate(Vector3 p) => SetMinMax(Vector3.Min(min, p), Vector3.Max(max, p));
        public void Encapsulate(Bounds b) { Encapsulate(b.min); Encapsulate(b.max); }
        public bool Contains(Vector3 p) { Vector3 a = min, b = max; return p.x >= a.x && p.x <= b.x && p.y >= a.y && p.y <= b.y && p.z >= a.z && p.z <= b.z; }
        public Vector3 ClosestPoint(Vector3 p) { Vector3 a = min, b = max; return new Vector3(Mathf.Clamp(p.x, a.x, b.x), Mathf.Clamp(p.y, a.y, b.y), Mathf.Clamp(p.z, a.z, b.z)); }
        public override string ToString() => "Center: " + m_Center + ", Extents: " + m_Extents;
    }

    // Layer names are a fixed table (the names the game's code asks for, plus the engine's built-in ones).
    [Serializable]
    public partial struct LayerMask
    {
        int m_Mask;
        static readonly string[] names = BuildNames();
        static string[] BuildNames()
        {
            var n = new string[32];
            n[0] = "Default"; n[1] = "TransparentFX"; n[2] = "Ignore Raycast"; n[4] = "Water"; n[5] = "UI";
            // 11 and 13 stay unnamed: Player.UpdateClipping puts tank bodies on them by number
            n[8] = "Parts"; n[10] = "TerrainIsland"; n[12] = "TerrainNoTexture";
            n[14] = "TerrainShellPassthrough"; n[15] = "KinematicCrate"; n[16] = "DynamicCrate"; n[17] = "CrateNoStick"; n[18] = "Terrain";
            return n;
        }
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask m) => m.m_Mask;
        public static implicit operator LayerMask(int i) => new LayerMask { m_Mask = i };
        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
            return m;
        }
    }

    [Serializable]
    public partial struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = 0; outTangent = 0; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    // Evaluates linearly between keys, holding the end values outside them.
    [Serializable]
    public partial class AnimationCurve
    {
        List<Keyframe> m_Keys = new List<Keyframe>();
        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public Keyframe[] keys
        {
            get => m_Keys.ToArray();
            set { m_Keys = new List<Keyframe>(value ?? new Keyframe[0]); m_Keys.Sort((a, b) => a.time.CompareTo(b.time)); }
        }
        public int length => m_Keys.Count;
        /// <summary>
        /// Key tangents are ignored here: the value is a straight line between the two keys around
        /// time, unlike Unity, which evaluates a Hermite curve from each key's in and out tangents,
        /// so the tangents Linear sets make no difference in this stub.
        /// </summary>
        public float Evaluate(float time)
        {
            int n = m_Keys.Count;
            if (n == 0) return 0f;
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            if (time >= m_Keys[n - 1].time) return m_Keys[n - 1].value;
            for (int i = 0; i < n - 1; i++)
            {
                Keyframe a = m_Keys[i], b = m_Keys[i + 1];
                if (time <= b.time)
                {
                    float span = b.time - a.time;
                    return span <= 0f ? b.value : Mathf.LerpUnclamped(a.value, b.value, (time - a.time) / span);
                }
            }
            return m_Keys[n - 1].value;
        }
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float s = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0, s), new Keyframe(timeEnd, valueEnd, s, 0));
        }
    }

    [Serializable]
    public partial class Gradient
    {
        /// <summary>No scene here sets a gradient's keys: each is the engine's new gradient, white from end to end.</summary>
        public Color Evaluate(float time) => Color.white;
    }

    // Seedable xorshift128 generator.
    public static partial class Random
    {
        [Serializable]
        public struct State { internal uint s0, s1, s2, s3; }
        static State st;
        /// <summary>
        /// Every run starts from seed 0 here, so the sequence repeats from run to run unless
        /// InitState is called; Unity instead seeds the generator differently at each start-up.
        /// </summary>
        static Random() { InitState(0); }
        public static State state { get => st; set => st = value; }
        public static void InitState(int seed)
        {
            uint s = (uint)seed;
            st.s0 = s;
            st.s1 = s * 1812433253u + 1u;
            st.s2 = st.s1 * 1812433253u + 1u;
            st.s3 = st.s2 * 1812433253u + 1u;
        }
        static uint Next()
        {
            uint t = st.s0 ^ (st.s0 << 11);
            st.s0 = st.s1; st.s1 = st.s2; st.s2 = st.s3;
            st.s3 = st.s3 ^ (st.s3 >> 19) ^ t ^ (t >> 8);
            return st.s3;
        }
        static float Next01() => (Next() & 0x7FFFFF) / 8388607f;
        public static float value => Next01();
        public static float Range(float min, float max) => min + (max - min) * Next01();
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            if (max < min) return min - (int)(Next() % (uint)(min - max)) ;
            return min + (int)(Next() % (uint)(max - min));
        }
        public static Vector2 insideUnitCircle
        {
            get
            {
                float ang = Range(0f, Mathf.PI * 2f), rad = Mathf.Sqrt(Next01());
                return new Vector2(Mathf.Cos(ang) * rad, Mathf.Sin(ang) * rad);
            }
        }
        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f), ang = Range(0f, Mathf.PI * 2f), r = Mathf.Sqrt(1f - z * z);
                return new Vector3(Mathf.Cos(ang) * r, Mathf.Sin(ang) * r, z);
            }
        }
        public static Quaternion rotation => Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f));
    }
}
