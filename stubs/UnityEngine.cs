/*
 * Stand-in for the Unity engine (UnityEngine and UnityEngine.UI), written from what src/ calls.
 * The maths types do real maths. The renderer and the input devices are plain stand-ins: Screen,
 * Time, Input and Event.current hold state that the host sets each frame, and every GUI draw call
 * writes one line to standard output instead of reaching a screen.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero => new Vector2(0f, 0f);
        public float magnitude => (float)Math.Sqrt(x * x + y * y);

        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);

        public override string ToString() => "(" + Gui.F(x) + ", " + Gui.F(y) + ")";
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }

        public static Color white => new Color(1f, 1f, 1f, 1f);

        public override string ToString() => "RGBA(" + Gui.F(r) + ", " + Gui.F(g) + ", " + Gui.F(b) + ", " + Gui.F(a) + ")";
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        public static Rect zero => new Rect(0f, 0f, 0f, 0f);
        public float xMax => x + width;
        public float yMax => y + height;

        public bool Contains(Vector2 p) => p.x >= x && p.x < xMax && p.y >= y && p.y < yMax;

        public override string ToString() => "(" + Gui.F(x) + ", " + Gui.F(y) + ", " + Gui.F(width) + ", " + Gui.F(height) + ")";
    }

    /// Only the 2D affine part that GUI.matrix uses: m00 m01 m03 / m10 m11 m13.
    public struct Matrix4x4
    {
        public float m00, m01, m03, m10, m11, m13;

        public static Matrix4x4 identity => new Matrix4x4 { m00 = 1f, m11 = 1f };

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new Matrix4x4
        {
            m00 = a.m00 * b.m00 + a.m01 * b.m10,
            m01 = a.m00 * b.m01 + a.m01 * b.m11,
            m03 = a.m00 * b.m03 + a.m01 * b.m13 + a.m03,
            m10 = a.m10 * b.m00 + a.m11 * b.m10,
            m11 = a.m10 * b.m01 + a.m11 * b.m11,
            m13 = a.m10 * b.m03 + a.m11 * b.m13 + a.m13,
        };
    }

    public static class Mathf
    {
        public const float Deg2Rad = (float)(Math.PI / 180.0);
        public const float Rad2Deg = (float)(180.0 / Math.PI);

        public static float Abs(float f) => Math.Abs(f);
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
        public static float Clamp01(float v) => Clamp(v, 0f, 1f);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
    }

    public enum HideFlags { None, HideAndDontSave }
    public enum TextureFormat { RGBA32 }
    public enum CursorMode { Auto }
    public enum FontStyle { Normal, Bold }
    public enum TextClipping { Overflow }
    public enum TextAnchor { MiddleLeft, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum EventType { Layout, Repaint }

    public class MonoBehaviour { }

    public class Transform
    {
        public Vector3 position;
    }

    public class GameObject
    {
        public bool activeSelf { get; private set; } = true;
        public void SetActive(bool value) { activeSelf = value; }
    }

    public class RectTransform
    {
        public Vector2 sizeDelta;
    }

    public class Canvas
    {
        public float scaleFactor = 1f;
    }

    public class Texture
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public HideFlags hideFlags;
    }

    public class Texture2D : Texture
    {
        private Color[] _pixels;

        /// <summary>
        /// The format and mipChain arguments are ignored in this stub, while Unity creates the
        /// texture in that format and with mipmap levels when mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color c) { _pixels[y * width + x] = c; }
        public void SetPixels(Color[] colors) { _pixels = (Color[])colors.Clone(); }
        public Color[] GetPixels() => (Color[])_pixels.Clone();
        /// <summary>
        /// Apply does nothing in this stub; in Unity it uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public class Sprite
    {
        public Texture2D texture { get; private set; }
        public Rect textureRect { get; private set; }

        /// <summary>
        /// The pivot is dropped in this stub, whereas a Unity sprite keeps it.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, textureRect = rect };
        }
    }

    public class Font
    {
        /// <summary>
        /// The font names and size are ignored and a blank Font is returned, unlike Unity, which
        /// loads the named OS font.
        /// </summary>
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) => new Font();
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public TextClipping clipping;
        public bool wordWrap;
        public bool richText;

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            normal = new GUIStyleState { textColor = other.normal.textColor };
            font = other.font;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            clipping = other.clipping;
            wordWrap = other.wordWrap;
            richText = other.richText;
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle();
    }

    /// Every draw writes one line: what is drawn (the text, or the tint colour), the rect in GUI
    /// pixels, and the angle when GUI.matrix is rotated.
    public static class GUI
    {
        public static Color color = Color.white;
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static GUISkin skin = new GUISkin();

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Console.WriteLine("Label " + position + Gui.Angle() + " " + text);
        }

        public static void DrawTexture(Rect position, Texture image)
        {
            Console.WriteLine("Texture " + position + Gui.Angle() + " " + color);
        }

        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords, bool alphaBlend)
        {
            Console.WriteLine("Sprite " + position + Gui.Angle() + " " + color + " uv " + texCoords);
        }
    }

    public static class GUIUtility
    {
        /// Rotates GUI.matrix by angle degrees about pivot, in GUI pixels.
        public static void RotateAroundPivot(float angle, Vector2 pivot)
        {
            float c = (float)Math.Cos(angle * Mathf.Deg2Rad), s = (float)Math.Sin(angle * Mathf.Deg2Rad);
            var rot = new Matrix4x4
            {
                m00 = c, m01 = -s, m03 = pivot.x - c * pivot.x + s * pivot.y,
                m10 = s, m11 = c, m13 = pivot.y - s * pivot.x - c * pivot.y,
            };
            GUI.matrix = rot * GUI.matrix;
        }
    }

    internal static class Gui
    {
        internal static string F(float f) => f.ToString("0.##", CultureInfo.InvariantCulture);

        internal static string Angle()
        {
            var m = GUI.matrix;
            if (m.m10 == 0f && m.m00 > 0f) return "";
            return " angle " + F(Mathf.Atan2(m.m10, m.m00) * Mathf.Rad2Deg);
        }
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color c)
        {
            return Byte(c.r) + Byte(c.g) + Byte(c.b);
        }

        private static string Byte(float f) => ((int)Math.Round(Mathf.Clamp01(f) * 255f)).ToString("X2");
    }

    public static class Cursor
    {
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            Console.WriteLine(texture == null ? "Cursor default" : "Cursor " + texture.width + "x" + texture.height + " hotspot " + hotspot);
        }
    }

    public class Camera
    {
        public Transform transform = new Transform();
        /// Vertical field of view in degrees.
        public float fieldOfView = 60f;

        /// A pinhole camera at transform.position looking along +z: x and y in screen pixels from
        /// the bottom left, z the depth in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            // The camera's rotation is ignored in this stub and it always looks along +z, unlike
            // Unity, which projects along the camera's own forward axis.
            Vector3 d = p - transform.position;
            float f = Screen.height * 0.5f / (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3(Screen.width * 0.5f + d.x / d.z * f, Screen.height * 0.5f + d.y / d.z * f, d.z);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// These are plain writable fields in this stub; Unity's Screen.width and Screen.height are
        /// read-only properties that report the window.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
    }

    public static class Time
    {
        /// <summary>
        /// Nothing advances this in the stub, unlike Unity, which counts frames itself; the host or
        /// a test sets it.
        /// </summary>
        public static int frameCount;
    }

    public static class Input
    {
        /// Pixels from the bottom left of the screen.
        public static Vector3 mousePosition;
        public static Vector2 mouseScrollDelta;
        private static readonly bool[] _held = new bool[3];
        private static readonly bool[] _down = new bool[3];

        /// Set by the host once a frame: a button held now and not on the frame before counts as
        /// pressed down in this frame.
        public static void SetMouseButton(int button, bool held)
        {
            _down[button] = held && !_held[button];
            _held[button] = held;
        }

        public static bool GetMouseButton(int button) => _held[button];
        public static bool GetMouseButtonDown(int button) => _down[button];
    }

    public class Event
    {
        public static Event current;
        public EventType type;
    }
}

namespace UnityEngine.UI
{
    public class Text
    {
        public string text = "";
        public bool supportRichText = true;
        public int fontSize = 14;
        public GameObject gameObject = new GameObject();
        public RectTransform rectTransform = new RectTransform();

        /// Width of the visible text, markup tags left out, at half the font size a character.
        public float preferredWidth
        {
            get
            {
                string visible = supportRichText ? Regex.Replace(text ?? "", "</?[a-z]+(=[^>]*)?>", "") : text ?? "";
                return visible.Length * fontSize * 0.5f;
            }
        }
    }
}
