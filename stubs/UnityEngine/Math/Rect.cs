// Stand-in for Unity's Rect: 2D rectangle by position and size.
using System;

namespace UnityEngine;

public struct Rect : IEquatable<Rect>
{
    public float x;
    public float y;
    public float width;
    public float height;

    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

    public float xMin => x;
    public float yMin => y;
    public float xMax => x + width;
    public float yMax => y + height;

    /// <summary>
    /// Negative width or height still contains points here because the edges are ordered first;
    /// Unity's Contains(Vector2) does not order them.
    /// </summary>
    public bool Contains(Vector2 point) =>
        point.x >= Math.Min(xMin, xMax) && point.x < Math.Max(xMin, xMax) && point.y >= Math.Min(yMin, yMax) && point.y < Math.Max(yMin, yMax);

    public static bool operator ==(Rect a, Rect b) => a.Equals(b);
    public static bool operator !=(Rect a, Rect b) => !a.Equals(b);

    public bool Equals(Rect other) => x.Equals(other.x) && y.Equals(other.y) && width.Equals(other.width) && height.Equals(other.height);
    public override bool Equals(object other) => other is Rect r && Equals(r);
    public override int GetHashCode() => HashCode.Combine(x, y, width, height);
    public override string ToString() => FormattableString.Invariant($"(x:{x:F2}, y:{y:F2}, width:{width:F2}, height:{height:F2})");
}
