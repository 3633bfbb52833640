using System.Collections;
using UnityEngine;

/// <summary>
/// Camera flights of the tutorial: the main camera leaves the player, passes the points in order within the time, and
/// comes back to where it was on the player.
/// </summary>
public static class CameraMover_Scr
{
    public static IEnumerator CameraMoveEnum(Transform[] points, float time)
    {
        Transform cam = Camera.main.transform;
        Vector3 position = cam.localPosition;
        Quaternion rotation = cam.localRotation;

        for (float t = 0f; t < time; t += Time.deltaTime)
        {
            float along = t / time * (points.Length - 1);
            int from = System.Math.Min((int)along, points.Length - 1);
            int to = System.Math.Min(from + 1, points.Length - 1);
            cam.position = Vector3.Lerp(points[from].position, points[to].position, along - from);
            cam.rotation = Quaternion.Slerp(points[from].rotation, points[to].rotation, along - from);
            yield return null;
        }

        cam.localPosition = position;
        cam.localRotation = rotation;
    }
}
