/*
 * Stand-in for the game engine's UnityEngine types that the mod calls: plain maths, colours,
 * textures and materials, with nothing rendered behind them.
 */
using System;

namespace UnityEngine;

public class Object
{
    public string name;
}

public class Texture2D : Object
{
}

public class Shader : Object
{
}

public class Material : Object
{
    public Shader shader;

    public Texture2D mainTexture;

    public Color color;

    public Material(Shader shader) => this.shader = shader;
}

public struct Color
{
    public float r, g, b, a;

    public static Color white => new Color { r = 1f, g = 1f, b = 1f, a = 1f };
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

    public static Vector3 zero => default;
}

public static class Mathf
{
    public static int Max(int a, int b) => Math.Max(a, b);

    public static float Max(float a, float b) => Math.Max(a, b);

    public static float Clamp01(float value) => Math.Min(1f, Math.Max(0f, value));

    public static int Clamp(int value, int min, int max) => Math.Min(max, Math.Max(min, value));

    public static int FloorToInt(float value) => (int)Math.Floor(value);
}
