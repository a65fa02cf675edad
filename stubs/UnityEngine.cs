/*
 * Stand-in for the Unity engine, which is not served here: only the types and members that src/
 * uses. Nothing is rendered. The GUI draw calls do nothing and are kept from inlining so that the
 * mod's Harmony patches take effect; the host sets the current event and advances the frame count.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        private static int lastInstanceId;
        private readonly int instanceId = Interlocked.Increment(ref lastInstanceId);

        public string name { get; set; }

        public int GetInstanceID()
        {
            return instanceId;
        }
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
    }

    public class Shader : Object
    {
    }

    public class Material : Object
    {
        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero
        {
            get { return new Vector2(0f, 0f); }
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float xMax
        {
            get { return x + width; }
        }

        public float yMax
        {
            get { return y + height; }
        }

        public bool Contains(Vector2 point)
        {
            return point.x >= x && point.x < xMax && point.y >= y && point.y < yMax;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
        }
    }

    public static class Mathf
    {
        public static float Max(float a, float b)
        {
            return Math.Max(a, b);
        }

        public static int RoundToInt(float f)
        {
            return (int)Math.Round(f);
        }
    }

    /// <summary>
    /// The host advances frameCount once per frame.
    /// </summary>
    public static class Time
    {
        public static int frameCount { get; set; }
    }

    public enum EventType
    {
        MouseDown,
        MouseUp,
        Repaint
    }

    /// <summary>
    /// The host sets current to the GUI event that it is playing.
    /// </summary>
    public class Event
    {
        public static Event current { get; set; }

        public EventType type;
        public int button;
        public Vector2 mousePosition;
    }

    public enum ScaleMode
    {
        ScaleToFit
    }

    public static class GUI
    {
        public static Color color { get; set; } = new Color(1f, 1f, 1f);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords)
        {
        }
    }
}
