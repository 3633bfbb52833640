using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;

/// <summary>
/// Runs in the editor. Ticking resize triggers one pass and then unticks itself.
/// </summary>
[ExecuteInEditMode]
public class TextureResizer : MonoBehaviour {

    public Texture2D[] textures;
    public bool resize;

    void Update()
    {
        if (resize)
        {
            resize = !resize;
            Resize();
        }
    }

    void Resize()
    {
        for (int i = 0; i < textures.Length; i++)
        {
            // Each side grows by its own remainder mod 4, so 130 x 98 becomes 132 x 100.
            textures[i].Resize(textures[i].width + textures[i].width % 4, textures[i].height + textures[i].height % 4, TextureFormat.ETC2_RGBA8, false);
        }
    }
}
