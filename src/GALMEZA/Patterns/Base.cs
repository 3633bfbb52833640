/*
 * Static helpers: coroutines that load a file or URL through Unity's WWW and hand the result to
 * callbacks, a delayed action, file saving, XML serialization to and from files and strings,
 * vector rounding, substring-based enum lookup, recursive layer setting and a blocking ping. The
 * coroutine helpers must be run with StartCoroutine, and their results only arrive through the
 * callbacks. The two XML readers turn off external entity resolution and return a fallback value
 * instead of throwing on bad input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using GALMEZA.Reusable;
using System.Net.NetworkInformation;
using System.Net;

namespace GALMEZA.Patterns
{
    public static class Base
    {
        /// <summary>
        /// Gets the file in streaming assets.
        /// Файл будет записан в FileCallback
        /// </summary>
        /// <param name="path">Path.</param>
        /// <param name="fileCallback">File callback.</param>
        public static IEnumerator GetFileInStreamingAssets(string path, Action<string> fileCallback)
        {
            WWW www = new WWW(path);
            while (!www.isDone)
            {
                yield return null;
            }
            fileCallback(www.text);
            yield return null;
        }

        /// <summary>
        /// Gets the file in streaming assets.
        /// Файл будет записан в FileCallback
        /// </summary>
        /// <param name="path">Path.</param>
        /// <param name="fileCallback">File callback.</param>
        public static IEnumerator GetFileInStreamingAssets(string path, Action<byte[]> fileCallback)
        {
            // Same as the text overload but passes the raw bytes.
            WWW www = new WWW(path);
            while (!www.isDone)
            {
                yield return null;
            }
            fileCallback(www.bytes);
            yield return null;
        }

        /// <summary>
        /// Получает аттрибут с класса
        /// </summary>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        /// <param name="t">description</param>
        public static T GetAttribute<T>(Type t) where T : Attribute
        {
            // Null when the type has no T attribute; the MinMaxRange lookup below is only logged
            // and does not change the result.
            T typeAttr = (T)Attribute.GetCustomAttribute(t, typeof(T));
            if (typeAttr == null)
            {
                Debug.Log("The attribute was not found.");
            }
            else
            {
                Debug.Log(typeAttr.ToString());
            }

            MinMaxRange typeRangeAttr = (MinMaxRange)Attribute.GetCustomAttribute(t, typeof(MinMaxRange));
            if (typeRangeAttr == null)
            {
                Debug.Log("The attribute was not found.");
            }
            else
            {
                Debug.Log(typeRangeAttr.ToString());
            }
            return typeAttr;
        }


        /// <summary>
        /// Записывает файл в заданном месте.
        /// </summary>
        /// <param name="data">Data.</param>
        /// <param name="path">Path.</param>
        public static void SaveFile(byte[] data, string path, SaveMode savemode)
        {
            //Test Folder
            if (path.Contains('/'))
            {
                // Only logs; no directory is created, so a missing folder makes the FileStream
                // constructor throw.
                Debug.Log("IsContainsFolder " + path);
            }

            // FileMode.CreateNew throws IOException if the file exists, so this delete is what
            // lets Rewrite overwrite an existing path.
            if (savemode == SaveMode.Rewrite)
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            FileStream stream = new FileStream(path, FileMode.CreateNew);
            stream.Write(data, 0, data.Length);
            stream.Dispose();
        }


        /// <summary>
        /// Определяет слой у объекта и его детей
        /// Sets the layer recursive.
        /// </summary>
        /// <param name="go">Go.</param>
        /// <param name="layer">Layer.</param>
        public static void SetLayerRecursive(this GameObject go, int layer)
        {
            go.layer = layer;
            // Enumerating a Transform yields its direct children; recursion then reaches every
            // descendant depth first.
            foreach (Transform child in go.transform)
            {
                SetLayerRecursive(child.gameObject, layer);
            }
        }


        /// <summary>
        /// Vecктор до определённого десятичного
        /// </summary>
        /// <returns>The round.</returns>
        /// <param name="vector">Vector.</param>
        /// <param name="accuracy">Accuracy.</param>
        public static Vector3 Round(this Vector3 vector, float accuracy = 1f)
        {
            // Scales so accuracy becomes 1, rounds, and scales back: x 1.26 with accuracy 0.5
            // gives 2.52, rounds to 3 and returns 1.5. An accuracy of 0 gives non-finite
            // components.
            vector /= accuracy;
            return new Vector3(
            Mathf.Round(vector.x),
            Mathf.Round(vector.y),
            Mathf.Round(vector.z)
            ) * accuracy;
        }


        public static Vector3 Floor(Vector3 vector, float accuracy = 1f)
        {
            // Same scaling as Round but floors toward negative infinity: -0.3 with accuracy 1
            // gives -1. Unlike Round this is not an extension method.
            vector /= accuracy;

            return new Vector3(
            (float)Math.Floor(vector.x),
            (float)Math.Floor(vector.y),
            (float)Math.Floor(vector.z)
            ) * accuracy;
        }

        /// <summary>
        /// Перевод строки в Enum
        /// </summary>
        /// <returns>The enum.</returns>
        /// <param name="value">Value.</param>
        public static T StringToEnum<T>(this string value) where T : struct, IConvertible
        {
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("<T> must be an enumerated type");
            }

            // Matches by case-sensitive substring of the member name, in the order Enum.GetValues
            // returns; the first hit wins, and no hit returns default(T), the enum's zero value. A
            // null value makes Contains throw.
            return Enum.GetValues(typeof(T)).Cast<T>().FirstOrDefault(x => x.ToString().Contains(value));
        }


        public enum SaveMode
        {
            Rewrite
        }

        /// <summary>
        /// Отложенное действие
        /// </summary>
        /// <returns>The action.</returns>
        /// <param name="time">Time.</param>
        /// <param name="action">Action.</param>
        public static IEnumerator DelayedAction(float time, Action action)
        {
            // WaitForSeconds uses scaled time, so a time scale of 0 holds the action back.
            yield return new WaitForSeconds(time);
            action();
        }

        /// <summary>
        /// Загрузка текста по адресу
        /// </summary>
        /// <returns>The download.</returns>
        /// <param name="url">URL.</param>
        /// <param name="progress">Progress.</param>
        /// <param name="error">Error.</param>
        /// <param name="data">Data.</param>
        public static IEnumerator WWWLoad(string url, Action<float> progress, Action<string> error, Action<string> data)
        {
            WWW w = new WWW (url);
		
            // progress and error may be null, but data may not: it is invoked without a check on
            // success.
            while (!w.isDone) 
            {
                if (progress != null)
                    progress.Invoke(w.progress);
                yield return null;
            }

            // On error the data callback is never called and the coroutine ends here.
            if (w.error != null)
            {
                Debug.LogError (w.error);
                if (error != null)
                    error.Invoke (w.error);
                yield break;
            }

            if (progress != null)
                progress.Invoke (1f);
            data.Invoke (w.text);
            w.Dispose ();
        }

        /// <summary>
        /// проверка на лаг сервера
        /// </summary>
        public static class Ping
        {
            /// <summary>
            /// Gets the ping.
            /// </summary>
            /// <returns>The ping.</returns>
            /// <param name="adress">Adress.</param>
            public static float GetPing(string adress)
            {
                System.Net.NetworkInformation.Ping pingSender = new System.Net.NetworkInformation.Ping();
                // Send blocks the calling thread until a reply arrives or the default timeout
                // passes, so on the main thread it stalls the frame.
                PingReply reply = pingSender.Send(adress);

                IPStatus status = reply.Status;

                Debug.LogWarningFormat("[Ping status : {0}]", status.ToString());
                // RoundtripTime is in milliseconds; any non-success status, such as a timeout,
                // returns infinity so callers can compare it like a very large delay.
                return status == IPStatus.Success ? reply.RoundtripTime : Mathf.Infinity;
            }

        }

        /// <summary>
        /// Сериализация объекта
        /// </summary>
        public static class XmlSerial
        {
            /// <summary>
            /// Writes the xml.
            /// </summary>
            /// <param name="filePath">File path.</param>
            /// <param name="objectToWrite">Object to write.</param>
            /// <param name="append">If set to <c>true</c> append.</param>
            public static void WriteXml<T>(string filePath, T objectToWrite, bool append = false) where T : new()
            {
                TextWriter writer = null;
                try
                {
                    var serializer = new XmlSerializer(typeof(T));
                    // The finally block closes the writer even when serialization throws; append
                    // is passed straight to StreamWriter.
                    writer = new StreamWriter(filePath, append);
                    serializer.Serialize(writer, objectToWrite);
                }
                finally
                {
                    if (writer != null)
                        writer.Close();
                }
            }

            /// <summary>
            /// Reads the xml.
            /// </summary>
            /// <returns>The xml.</returns>
            /// <param name="filePath">File path.</param>
            public static T ReadXml<T>(string filePath) where T : new()
            {
                if (!File.Exists(filePath))
                {
                    Debug.LogError("File Not Found : " + filePath);
                    return default(T);
                }
                TextReader reader = null;
                try
                {
                    var serializer = new XmlSerializer(typeof(T));
                    reader = new StreamReader(filePath);
                    // A null XmlResolver stops the reader from resolving external entities. A
                    // missing file or any parse error is logged and gives default(T), which is
                    // null for reference types.
                    return (T)serializer.Deserialize(XmlReader.Create(reader, new XmlReaderSettings { XmlResolver = null }));
                }
                catch (Exception er)
                {
                    Debug.LogError(filePath + er);
                    return default(T);
                }
                finally
                {
                    if (reader != null)
                        reader.Close();
                }
            }

            public static string GetXML<T>(T obj) where T : new()
            {
                XmlSerializer ser = new XmlSerializer(typeof(T));
                using (var stringWriter = new StringWriter())
                {
                    ser.Serialize(stringWriter, obj);
                    // StringWriter reports UTF-16, so the XML declaration in the result names
                    // utf-16.
                    return stringWriter.ToString();
                }
            }

            /// <summary>
            /// Gets the object from XML.
            /// </summary>
            /// <returns>The object from XML.</returns>
            /// <param name="txt">Text.</param>
            public static T GetObjectFromXML<T>(string txt) where T : new()
            {
                StringReader stringReader = null;
                try
                {
                    XmlSerializer ser = new XmlSerializer(typeof(T));
                    stringReader = new StringReader(txt);
                    // Unlike ReadXml, failure returns a new T instead of default, so GetStacksInfo
                    // gets an empty list; a null txt also ends here, since StringReader rejects
                    // null.
                    return (T)ser.Deserialize(XmlReader.Create(stringReader, new XmlReaderSettings { XmlResolver = null }));
                }
                catch (Exception er)
                {
                    Debug.LogError(er);
                    return new T();
                }
                finally
                {
                    if (stringReader != null)
                        stringReader.Close();
                }
            }
        }
    }


}
