// Stand-in for Unity's UnityEngine.Camera (and Canvas, CanvasGroup, ICanvasRaycastFilter): an orthographic view mapping world and screen points; nothing is rendered.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public bool orthographic { get; set; } = true;
        public RenderTexture targetTexture { get; set; }

        public static Camera[] allCameras => FindObjectsOfType<Camera>();

        // The first enabled camera tagged MainCamera; a scene always has one, so the stand-in makes it when the scene lacks it.
        public static Camera main
        {
            get
            {
                Camera cam = allCameras.FirstOrDefault(c => c.gameObject.tag == "MainCamera");
                if (cam != null) return cam;
                var go = new GameObject("Main Camera");
                go.tag = "MainCamera";
                go.transform.position = new Vector3(0f, 0f, -10f);
                go.AddComponent<AudioListener>();
                return go.AddComponent<Camera>();
            }
        }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        float PixelsPerUnit => pixelHeight / (2f * orthographicSize);

        /// <summary>
        /// Rotation and the orthographic flag are ignored: both mappings treat the camera as
        /// unrotated and orthographic, while Unity uses its rotation and, for a perspective camera,
        /// its field of view.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 d = position - transform.position;
            return new Vector3(pixelWidth / 2f + d.x * PixelsPerUnit, pixelHeight / 2f + d.y * PixelsPerUnit, d.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (position.x - pixelWidth / 2f) / PixelsPerUnit, c.y + (position.y - pixelHeight / 2f) / PixelsPerUnit, c.z + position.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, 0f)), Vector3.forward);
        }

        public void Render() { }
    }

    public class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public float scaleFactor { get; set; } = 1f;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }
}
