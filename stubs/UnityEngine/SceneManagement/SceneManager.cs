// Stand-in for Unity's SceneManager and Scene: a scene holds what the host registered for its name; loads happen at the end of the frame.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData
    {
        internal string name;
        internal int buildIndex = -1, handle;
        internal bool isLoaded, isAsset;
    }

    public struct Scene : IEquatable<Scene>
    {
        internal SceneData m_Data;
        internal Scene(SceneData data) { m_Data = data; }
        public string name { get { return m_Data?.name; } }
        public int buildIndex { get { return m_Data?.buildIndex ?? -1; } }
        public int handle { get { return m_Data?.handle ?? 0; } }
        public bool isLoaded { get { return m_Data != null && m_Data.isLoaded; } }
        internal bool isAsset { get { return m_Data != null && m_Data.isAsset; } }
        public int rootCount { get { return GetRootGameObjects().Length; } }
        public bool IsValid() { return m_Data != null && (m_Data.isLoaded || m_Data.isAsset); }
        /// <summary>
        /// There is no load check here, so the match rests on the scene data alone. Unity throws an
        /// ArgumentException for a scene that is not loaded.
        /// </summary>
        public GameObject[] GetRootGameObjects() { SceneData d = m_Data; return Engine.AllObjects().Where(g => g.transform.parent == null && g.m_Scene.m_Data == d).ToArray(); }
        public bool Equals(Scene other) { return m_Data == other.m_Data; }
        public override bool Equals(object obj) { return obj is Scene s && Equals(s); }
        public override int GetHashCode() { return handle; }
        public static bool operator ==(Scene a, Scene b) { return a.m_Data == b.m_Data; }
        public static bool operator !=(Scene a, Scene b) { return a.m_Data != b.m_Data; }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        internal static void RaiseLoaded(Scene s, LoadSceneMode m) { sceneLoaded?.Invoke(s, m); }
        internal static void RaiseUnloaded(Scene s) { sceneUnloaded?.Invoke(s); }
        internal static void ClearEvents() { sceneLoaded = null; sceneUnloaded = null; }

        public static int sceneCount { get { return Engine.LoadedScenes.Count; } }
        public static Scene GetSceneAt(int index) { return new Scene(Engine.LoadedScenes[index]); }
        public static Scene GetActiveScene() { return new Scene(Engine.ActiveScene); }
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            Engine.ActiveScene = scene.m_Data;
            return true;
        }
        /// <summary>
        /// Matches the name exactly, whereas Unity also accepts the scene's path as listed in the
        /// build settings, without the .unity extension.
        /// </summary>
        public static Scene GetSceneByName(string name) { return new Scene(Engine.LoadedScenes.FirstOrDefault(s => s.name == name)); }
        public static Scene GetSceneByBuildIndex(int index) { return new Scene(Engine.LoadedScenes.FirstOrDefault(s => s.buildIndex == index)); }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { Engine.QueueLoad(sceneName, mode); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) { Engine.QueueLoad(Engine.SceneName(sceneBuildIndex), mode); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { return Engine.QueueLoad(sceneName, mode); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) { return Engine.QueueLoad(Engine.SceneName(sceneBuildIndex), mode); }

        public static bool UnloadScene(string sceneName) { return Engine.Unload(GetSceneByName(sceneName).m_Data); }
        public static bool UnloadScene(int sceneBuildIndex) { return Engine.Unload(GetSceneByBuildIndex(sceneBuildIndex).m_Data); }
        public static bool UnloadScene(Scene scene) { return Engine.Unload(scene.m_Data); }
        public static AsyncOperation UnloadSceneAsync(string sceneName) { return Engine.QueueUnload(GetSceneByName(sceneName).m_Data); }
        public static AsyncOperation UnloadSceneAsync(Scene scene) { return Engine.QueueUnload(scene.m_Data); }
    }
}
