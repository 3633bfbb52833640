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
            // Each side is rounded up to the next multiple of 4, so 129 x 98 becomes 132 x 100.
            textures[i].Resize((textures[i].width + 3) / 4 * 4, (textures[i].height + 3) / 4 * 4, TextureFormat.ETC2_RGBA8, false);
        }
    }
}
