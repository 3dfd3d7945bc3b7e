// Stands in for Unity's UnityEngine.SceneManagement (Scene, SceneManager, LoadSceneMode): one scene that holds every live root object; loading a scene records its name and raises the events, no scene file is read.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		internal int m_Handle;
		internal string m_Name;
		internal int m_BuildIndex;

		/// <summary>The scene's objects without a parent (every live root object, there being one scene).</summary>
		public GameObject[] GetRootGameObjects() {
			List<GameObject> roots = new List<GameObject>();
			foreach (Transform t in Object.FindObjectsOfType<Transform>()) {
				if (t.parent == null && !roots.Contains(t.gameObject)) roots.Add(t.gameObject);
			}
			return roots.ToArray();
		}

		public override bool Equals(object other) { return other is Scene && ((Scene)other).m_Handle == m_Handle; }
		public override int GetHashCode() { return m_Handle; }
	}

	public class SceneManager
	{
		static int s_NextHandle = 2;
		static Scene s_Active = new Scene { m_Handle = 1, m_Name = "GameScene", m_BuildIndex = 0 };

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static event UnityAction<Scene> sceneUnloaded;
		public static event UnityAction<Scene, Scene> activeSceneChanged;

		public static Scene GetActiveScene() { return s_Active; }

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { Load(sceneName, -1, mode); }

		/// <summary>Records the new scene as active and raises the unload, load and active-scene events.</summary>
		static void Load(string name, int buildIndex, LoadSceneMode mode) {
			Scene old = s_Active;
			Scene scene = new Scene { m_Handle = s_NextHandle++, m_Name = name, m_BuildIndex = buildIndex };
			if (mode == LoadSceneMode.Single) {
				s_Active = scene;
				if (sceneUnloaded != null) sceneUnloaded(old);
			}
			if (sceneLoaded != null) sceneLoaded(scene, mode);
			if (mode == LoadSceneMode.Single && activeSceneChanged != null) activeSceneChanged(old, scene);
		}
	}
}
