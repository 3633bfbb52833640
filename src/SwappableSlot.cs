/*
 * Shows a save slot's thumbnail. The target image is first reset to a placeholder. If the save
 * exists and a screenshot file named after its id is found in the persistent data folder, that
 * file is loaded into a sprite and shown instead.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
public class SwappableSlot : MonoBehaviour
{
    [SerializeField] private Sprite _baseSprite;
    [SerializeField] private Color _baseColor = Color.white;
    [SerializeField] private Color _screenColor = Color.white;
    public void SwapImage(int saveID, Image targetImage ,string fileType = ".png")
    {
        if (targetImage == null) return;

        // Resetting first means a slot with no save or no screenshot shows the placeholder rather
        // than whatever it showed before.
        targetImage.sprite = _baseSprite;
        targetImage.color = _baseColor;

        if (!SaveController.IsSaveExist(saveID)) return;

        string saveImageName = "SaveSlotImage" + saveID;
        // For save id 3 and the default type this gives persistentDataPath/SaveSlotImage3.png.
        string screenShotPath = Application.persistentDataPath + Path.DirectorySeparatorChar + saveImageName + fileType;

        if (File.Exists(screenShotPath))
        {
            byte[] fileData = System.IO.File.ReadAllBytes(screenShotPath);
            // The size given here is only a starting point; LoadImage replaces it with the file's
            // own dimensions.
            Texture2D scsh = new Texture2D(384, 300, TextureFormat.RGB24, false);
            scsh.LoadImage(fileData); //..this will auto-resize the texture dimensions.
            // The rect covers the whole loaded texture. The pivot (0, 0) is the bottom-left
            // corner.
            Sprite newSprite = Sprite.Create(scsh, new Rect(0, 0, scsh.width, scsh.height), new Vector2(0, 0));

            targetImage.sprite = newSprite;
            targetImage.color = _screenColor;
        }
    } 
}
