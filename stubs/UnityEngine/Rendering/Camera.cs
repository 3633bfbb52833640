// Stand-in for Unity's Camera: a perspective projection from its transform, field of view and the screen (or target texture) size; nothing is drawn.
using System;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public static Camera main { get { return GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>(); } }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public RenderTexture targetTexture { get; set; }

        public void Render() { }

        float PixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        float PixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        float TanHalfFov { get { return MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

        // x and y in 0..1 across the view, z the distance in front of the camera along its forward axis.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float ty = p.z * TanHalfFov, tx = ty * PixelWidth / PixelHeight;
            return new Vector3((p.x / tx + 1f) * 0.5f, (p.y / ty + 1f) * 0.5f, p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * PixelWidth, v.y * PixelHeight, v.z);
        }

        // From the near plane through the given pixel.
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float ty = TanHalfFov, tx = ty * PixelWidth / PixelHeight;
            var local = new Vector3((pos.x / PixelWidth * 2f - 1f) * tx, (pos.y / PixelHeight * 2f - 1f) * ty, 1f);
            Vector3 dir = transform.rotation * local;
            return new Ray(transform.position + dir * nearClipPlane, dir);
        }
    }
}
