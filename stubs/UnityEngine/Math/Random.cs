// Stand-in for Unity's Random: seedable global random numbers, points and rotations.
using System;

namespace UnityEngine;

public static class Random
{
    static int _seed = Environment.TickCount;
    static System.Random _rng = new System.Random(_seed);

    public static void InitState(int seed)
    {
        _seed = seed;
        _rng = new System.Random(seed);
    }

    public static int seed { get => _seed; set => InitState(value); }

    public static float value => _rng.Next(0, 16777217) / 16777216f;

    public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

    public static int Range(int minInclusive, int maxExclusive)
    {
        if (minInclusive < maxExclusive)
            return minInclusive + (int)(_rng.NextInt64((long)maxExclusive - minInclusive));
        if (minInclusive > maxExclusive)
            return minInclusive - (int)(_rng.NextInt64((long)minInclusive - maxExclusive));
        return minInclusive;
    }

    public static Vector3 insideUnitSphere
    {
        get
        {
            Vector3 p;
            do p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
            while (p.sqrMagnitude > 1f);
            return p;
        }
    }

    public static Quaternion rotation
    {
        get
        {
            float u1 = value, u2 = value * 2f * MathF.PI, u3 = value * 2f * MathF.PI;
            float s1 = MathF.Sqrt(1f - u1), s2 = MathF.Sqrt(u1);
            return new Quaternion(s1 * MathF.Sin(u2), s1 * MathF.Cos(u2), s2 * MathF.Sin(u3), s2 * MathF.Cos(u3));
        }
    }
}
