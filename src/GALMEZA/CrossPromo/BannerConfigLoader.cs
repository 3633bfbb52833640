/*
 * Obtains the cross-promo banner configuration either from a local resource or by downloading JSON
 * and deserializing it with Json.NET, then reports the outcome through one stored callback. Load
 * picks the source. The download runs as a coroutine through StaticCoroutine, so Config keeps its
 * previous value until the callback fires. A request error or a parse exception reports false and
 * leaves Config unchanged.
 */
using System;
using System.Collections;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace GALMEZA.CrossPromo
{
    public class BannerConfigLoader
    {
        private readonly string _serverConfigUrl;
        private readonly string _localConfigPath;

        private BannersConfig _config = null;
        private Action<bool> _loadCallback;
        private bool _useLocalConfig;

        public BannerConfigLoader(string configUrl, bool useLocalConfig, string localConfig)
        {
            _useLocalConfig = useLocalConfig;
            _serverConfigUrl = configUrl;
            _localConfigPath = localConfig;
        }


        public BannersConfig Config
        {
            get { return _config; }
        }


        public void Load(Action<bool> loadCallback)
        {
            // The callback is overwritten on each call, so every pending load reports to the most
            // recently supplied callback.
            _loadCallback = loadCallback;
            if (_useLocalConfig)
            {
                // The local path completes synchronously and always reports true, whatever GetData
                // returned.
                _config = ResourcesExtensions.GetData<BannersConfig>(_localConfigPath);
                SendCallback(true);
            }
            else
            {
                StartLoading(_serverConfigUrl);
            }
        }


        public void StartLoading(string downloadURL)
        {
            StaticCoroutine.DoCoroutine(Load(downloadURL));
        }


        private IEnumerator Load(string downloadURL)
        {
            UnityWebRequest www = UnityWebRequest.Get(downloadURL);
            www.Send();

            // Polls once per frame until the request finishes.
            while (!www.isDone)
                yield return null;

            bool isSuccess = true;

            if (www.isError)
            {
                isSuccess = false;
                Debug.Log("Banners config not loaded" + www.isError);
            }
            else
            {
                Debug.Log("Banners config loaded!");
                Debug.Log(www.downloadHandler.text);
                try
                {
                    _config = JsonConvert.DeserializeObject<BannersConfig>(www.downloadHandler.text);
                }
                catch (Exception e)
                {
                    Debug.Log("Can't get banners config: " + e.Message);
                    isSuccess = false;
                }
            }
            // The request is disposed before the callback runs, so it is released even if the
            // callback throws.
            www.Dispose();

            SendCallback(isSuccess);
        }

        private void SendCallback(bool value)
        {
            _loadCallback(value);
        }
    }
}
