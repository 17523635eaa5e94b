// Stands in for Unity's Camera and Ray: a perspective projection over the whole screen, as Unity
// works it out, so world positions land on the same screen pixels they would in the game.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        private Matrix4x4? customProjection;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float aspect => (float)pixelWidth / pixelHeight;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        /// <summary>Unity's own until a script sets one; ResetProjectionMatrix goes back to it.</summary>
        public Matrix4x4 projectionMatrix
        {
            get => customProjection ?? Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            set => customProjection = value;
        }

        public void ResetProjectionMatrix() => customProjection = null;

        // View space looks down -z, while the camera's transform looks down +z.
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Matrix4x4 flip = Matrix4x4.identity;
                flip[2, 2] = -1f;
                return flip * transform.worldToLocalMatrix;
            }
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 view = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 clip = projectionMatrix.Multiply(new Vector4(view.x, view.y, view.z, 1f));
            return new Vector3((clip.x / clip.w + 1f) * 0.5f * pixelWidth, (clip.y / clip.w + 1f) * 0.5f * pixelHeight, -view.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Matrix4x4 inverse = (projectionMatrix * worldToCameraMatrix).inverse;
            float x = position.x / pixelWidth * 2f - 1f;
            float y = position.y / pixelHeight * 2f - 1f;
            Vector3 near = inverse.MultiplyPoint(new Vector3(x, y, -1f));
            Vector3 far = inverse.MultiplyPoint(new Vector3(x, y, 1f));
            return new Ray(near, far - near);
        }
    }

    public struct Ray
    {
        private Vector3 dir;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            dir = direction.normalized;
        }

        public Vector3 origin { get; set; }

        public Vector3 direction
        {
            get => dir;
            set => dir = value.normalized;
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    /// <summary>Stands in for URP's per-camera settings.</summary>
    public sealed class UniversalAdditionalCameraData : MonoBehaviour
    {
        public bool dithering { get; set; }
    }

    public static class CameraExtensions
    {
        /// <summary>The camera's URP settings, added on first use as URP does.</summary>
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera) =>
            camera.GetComponent<UniversalAdditionalCameraData>() ?? camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
    }
}
