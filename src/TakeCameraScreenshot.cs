/*
 * Renders the camera tagged MainCamera into an off-screen render texture at a fixed resolution,
 * reads the pixels back into a texture and writes them out as a PNG file. The camera is looked up
 * once and cached. The singleton accessor only finds an existing instance and never creates one.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;

public class TakeCameraScreenshot : MonoBehaviour
{

    private static TakeCameraScreenshot _instance;
    private Camera _screenCamera;
    private const string CAMERA_TAG = "MainCamera";

    [SerializeField]
    private int _resWidth = 384;
    [SerializeField]
    private int _resHeight = 300;
    public static TakeCameraScreenshot Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<TakeCameraScreenshot>();
            }

            // Null when no instance is in the scene, since nothing is created here.
            return _instance;
        }
    }

    public Camera ScreenCamera
    {
        get
        {
            if (_screenCamera == null)
            {
                // The first tagged camera found is cached. If none is found, the search runs again
                // on the next access.
                Camera[] camerases = FindObjectsOfType<Camera>();

                foreach (Camera camera in camerases)
                {
                    if (camera.CompareTag(CAMERA_TAG))
                    {
                        _screenCamera = camera;
                        break;
                    }
                }
            }

            return _screenCamera;
        }
    }

    public void TakeScreenshot(string path, string name)
    {
        // Reading ScreenCamera fills _screenCamera, which the rest of the method uses directly.
        if(ScreenCamera == null)
        {
            return;
        }
        RenderTexture renderTexture = new RenderTexture(_resWidth, _resHeight, 24);

        _screenCamera.targetTexture = renderTexture;

        Texture2D texture2D = new UnityEngine.Texture2D(_resWidth, _resHeight, TextureFormat.RGB24, false);

        // ReadPixels copies from RenderTexture.active, so the texture is made active after
        // rendering and before reading. The camera's target is then cleared so it draws to the
        // screen again.
        _screenCamera.Render();

        RenderTexture.active = renderTexture;
        texture2D.ReadPixels(new Rect(0, 0, _resWidth, _resHeight), 0, 0);
        _screenCamera.targetTexture = null;
        RenderTexture.active = null; 
        // The render texture and the texture are destroyed to release their resources once the
        // bytes are taken.
        Destroy(renderTexture);

        byte[] bytes = texture2D.EncodeToPNG();
        Destroy(texture2D);
        // Path and name are joined with no separator added, so the path must end with one.
        string filePath = path + name + ".png";
        File.WriteAllBytes(filePath, bytes);

    }
}
