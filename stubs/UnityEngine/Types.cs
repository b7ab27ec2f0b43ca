// Stand-in for Unity's value types, enums and small statics.
using System;

namespace UnityEngine;

public struct Vector2
{
    public float x, y;

    public Vector2(float x, float y)
    {
        this.x = x;
        this.y = y;
    }

    public static Vector2 zero => new Vector2(0, 0);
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

    /// <summary>
    /// This prints every float digit, whereas Unity's rounds each part to a fixed number of
    /// decimals.
    /// </summary>
    public override string ToString()
    {
        return "(" + x + ", " + y + ", " + z + ")";
    }
}

public struct Quaternion
{
    public float x, y, z, w;

    public static Quaternion identity => new Quaternion { w = 1 };
}

public struct Rect
{
    public float x, y, width, height;

    public Rect(float x, float y, float width, float height)
    {
        this.x = x;
        this.y = y;
        this.width = width;
        this.height = height;
    }
}

public struct Color
{
    public float r, g, b, a;

    public Color(float r, float g, float b, float a = 1f)
    {
        this.r = r;
        this.g = g;
        this.b = b;
        this.a = a;
    }

    public static Color white => new Color(1, 1, 1);
    public static Color red => new Color(1, 0, 0);
    public static Color magenta => new Color(1, 0, 1);
    public static Color yellow => new Color(1, 0.92f, 0.016f);

    public override string ToString()
    {
        return "RGBA(" + r + ", " + g + ", " + b + ", " + a + ")";
    }
}

public static class Mathf
{
    public static int FloorToInt(float f)
    {
        return (int)Math.Floor(f);
    }
}

public static class Screen
{
    /// <summary>
    /// A fixed portrait size here; Unity reports the real screen.
    /// </summary>
    public static int width => 1080;
    public static int height => 1920;
}

public enum LogType
{
    Error,
    Assert,
    Warning,
    Log,
    Exception
}

public enum TextAnchor
{
    UpperLeft,
    MiddleLeft
}
