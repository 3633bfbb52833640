using Newtonsoft.Json;
using UnityEngine;

namespace GALMEZA.CrossPromo
{
    public static class ResourcesExtensions
    {
        /// <summary>
        /// The JSON text asset at that Resources path, deserialized.
        /// </summary>
        public static T GetData<T>(string resourcesPath)
        {
            return JsonConvert.DeserializeObject<T>(Resources.Load<TextAsset>(resourcesPath).text);
        }
    }
}
