/*
 * Puts downloaded banner images on disk and reads them back. CacheImage writes a texture,
 * GetSprite rebuilds a Sprite from the saved file, GetCachedFilesNames lists the banner IDs on
 * disk, and RemoveImageFromCache deletes one. Every path comes from GetPath, so these methods
 * agree on where each ID lives. Only CacheImage creates the folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace GALMEZA.CrossPromo
{
    /// <summary>
    /// The downloaded banner images, kept as PNG files named after their banner ID under
    /// persistentDataPath/Banners.
    /// </summary>
    public static class BannersCache
    {
        private const string EXTENSION = ".png";

        private static string CachePath
        {
            get { return Path.Combine(Application.persistentDataPath, "Banners"); }
        }

        private static string GetPath(string bannerID)
        {
            return Path.Combine(CachePath, bannerID + EXTENSION);
        }

        public static bool IsImageCached(string bannerID)
        {
            return File.Exists(GetPath(bannerID));
        }

        public static bool GetSprite(string bannerID, out Sprite sprite)
        {
            sprite = null;
            // The 2x2 size is only a starting size, because LoadImage resizes the texture to the
            // decoded image.
            var texture = new Texture2D(2, 2);
            // The check comes first, so a missing file returns false before ReadAllBytes runs.
            // Bytes that don't decode also return false and leave sprite null.
            if (!IsImageCached(bannerID) || !texture.LoadImage(File.ReadAllBytes(GetPath(bannerID))))
                return false;

            // The sprite covers the whole texture, with its pivot at the centre.
            sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            sprite.name = bannerID;
            return true;
        }

        public static IEnumerable<string> GetCachedFilesNames()
        {
            // The folder exists only after the first CacheImage, so before that nothing is cached.
            if (!Directory.Exists(CachePath))
                return Enumerable.Empty<string>();
            // Stripping the extension gives back the same IDs the other methods take.
            return Directory.GetFiles(CachePath, "*" + EXTENSION).Select(Path.GetFileNameWithoutExtension);
        }

        public static void RemoveImageFromCache(string bannerID)
        {
            File.Delete(GetPath(bannerID));
        }

        public static void CacheImage(string bannerID, Texture2D texture)
        {
            Directory.CreateDirectory(CachePath);
            // An existing file for the same ID is overwritten.
            File.WriteAllBytes(GetPath(bannerID), texture.EncodeToPNG());
        }
    }
}
