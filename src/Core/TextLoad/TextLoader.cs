/*
 * Two ITextLoader implementations fetch JSON text, one over HTTP and one from Unity Resources, and
 * deserialize it into T with Json.NET. Each keeps the raw string in Text and the result in Value,
 * then reports success through the callback. Any exception while reading or parsing is logged and
 * reported as false.
 */
using Core.PrivacyPolicy;
using Newtonsoft.Json;
using GALMEZA;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace Core.TextLoad
{
    public class WebTextLoader<T> : ITextLoader<T>
    {
        private string _url;
        private string _text;
        private T _value;

        public WebTextLoader(string url) { _url = url; }

        public string Text
        {
            get { return _text; }
        }
        public T Value => _value;

        /// <summary>
        /// Returns at once; the callback fires later from the coroutine, so Text and Value are not
        /// yet set on return.
        /// </summary>
        public void Load(Action<bool> loadCallback) { StartLoading(_url, loadCallback); }

        private void StartLoading(string downloadURL, Action<bool> loadCallback)
        {
            StaticCoroutine.DoCoroutine(LoadText(downloadURL, loadCallback));
        }

        private IEnumerator LoadText(string downloadURL, Action<bool> loadCallback)
        {
            var www = UnityWebRequest.Get(downloadURL);

            while (!www.isDone)
                yield return www.Send();

            try
            {
                _text = www.downloadHandler.text;
                _value = JsonConvert.DeserializeObject<T>(_text);
                loadCallback(true);
            }
            catch (Exception e)
            {
                Debug.Log(string.Format("Loading of {0} failded: {1}", downloadURL, e.Message));
                loadCallback(false);
            }
            // Both the success and failure branches fall through here, so the request is disposed
            // either way.
            www.Dispose();
        }

    }

    public class ResourcesTextLoader<T> : ITextLoader<T>
    {
        private string _path;
        private string _text;
        private T _value;
        public ResourcesTextLoader(string path) { _path = path; }

        public string Text => _text;
        public T Value => _value;

        /// <summary>
        /// Runs synchronously, so the callback fires before Load returns.
        /// </summary>
        public void Load(Action<bool> loadCallback)
        {
            try
            {
                // A missing asset makes Resources.Load return null, so reading text throws and the
                // catch reports false.
                _text = Resources.Load<TextAsset>(_path).text;
                _value = JsonConvert.DeserializeObject<T>(_text);
                loadCallback(true);
            }
            catch (Exception e)
            {
                Debug.Log(string.Format("Loading of {0} failded: {1}", _path, e.Message));
                loadCallback(false);
            }
        }

    }
}
