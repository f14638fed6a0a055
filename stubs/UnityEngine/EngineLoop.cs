// Stands in for the Unity engine: the player loop. EngineLoop is the stand-in's own host API (not a Unity
// class): the host registers its scenes, runs frames with RunFrame, reads Roots for its "show" command, and
// other threads (the HTTP stand-in) hand work to the main thread with Post.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class EngineLoop
	{
		static readonly List<GameObject> s_Roots = new List<GameObject>();
		static readonly List<string> s_SceneOrder = new List<string>();
		static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
		static readonly ConcurrentQueue<Action> s_Posted = new ConcurrentQueue<Action>();
		static string s_PendingScene;
		static AsyncOperation s_PendingSceneOperation;
		static float s_FixedTime;
		static string s_DataRoot;

		internal static int s_MainThreadId = Environment.CurrentManagedThreadId;

		// Every MonoBehaviour that has been woken (Awake called) and is not destroyed, in waking order.
		internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();

		//==== Host API

		// Adds a scene that Application.LoadLevel(name) can load; build creates the objects it starts with.
		public static void RegisterScene(string name, Action build)
		{
			if (!s_Scenes.ContainsKey(name)) s_SceneOrder.Add(name);
			s_Scenes[name] = build;
		}

		// The scene's root objects, active or not (objects kept by DontDestroyOnLoad included).
		public static IList<GameObject> Roots
		{
			get { return s_Roots.FindAll(go => !go.m_Destroyed).AsReadOnly(); }
		}

		// Runs action on the main thread at the start of the next frame. Safe from any thread.
		public static void Post(Action action)
		{
			if (action != null) s_Posted.Enqueue(action);
		}

		// Set once Application.Quit has been called; the host then stops running frames.
		public static bool QuitRequested { get; internal set; }

		// The folder under which Application.persistentDataPath and temporaryCachePath lie. The host may set
		// it before the first frame; by default it is the user's local application data folder.
		public static string DataRoot
		{
			get
			{
				if (s_DataRoot == null)
				{
					string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
					if (string.IsNullOrEmpty(local)) local = AppContext.BaseDirectory;
					s_DataRoot = Path.Combine(local, "Game");
				}
				return s_DataRoot;
			}
			set { s_DataRoot = value; }
		}

		// One frame: posted actions, a pending scene load, Starts, FixedUpdates, Updates, Invokes, coroutines,
		// LateUpdates, OnWillRenderObject on the objects a camera renders, end-of-frame coroutines, then the destroys
		// that were asked for.
		public static void RunFrame()
		{
			s_MainThreadId = Environment.CurrentManagedThreadId;
			Time.BeginFrame();
			Input.BeginFrame();

			RunPosted();
			if (s_PendingScene != null) LoadPendingScene();

			MonoBehaviour[] all = s_Behaviours.ToArray();
			foreach (MonoBehaviour b in all)
			{
				if (!b.m_Started && b.IsAlive && b.isActiveAndEnabled)
				{
					b.m_Started = true;
					Messages.CallLifecycle(b, "Start");
				}
			}

			float frameDelta = Time.deltaTime;
			while (s_FixedTime + Time.fixedDeltaTime <= Time.time)
			{
				s_FixedTime += Time.fixedDeltaTime;
				Time.fixedTime = s_FixedTime;
				Time.deltaTime = Time.fixedDeltaTime;
				CallAll("FixedUpdate");
				Time.deltaTime = frameDelta;
			}

			CallAll("Update");
			Invokes.Run();
			Coroutines.RunFrame(false);
			CallAll("LateUpdate");
			CallAll("OnWillRenderObject", true);
			Coroutines.RunFrame(true);
			Lifecycle.RunDestroys();
			s_Behaviours.RemoveAll(b => b.m_Destroyed);
		}

		// rendered: only to behaviours whose object has an enabled Renderer (every camera sees every such object).
		static void CallAll(string message, bool rendered = false)
		{
			foreach (MonoBehaviour b in s_Behaviours.ToArray())
			{
				if (!b.m_Started || !b.IsAlive || !b.isActiveAndEnabled) continue;
				if (!rendered || b.gameObject.m_Components.Exists(c => c is Renderer r && r.enabled)) Messages.CallLifecycle(b, message);
			}
		}

		static void RunPosted()
		{
			int count = s_Posted.Count;
			while (count-- > 0 && s_Posted.TryDequeue(out Action action))
			{
				try { action(); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}

		//==== Scenes

		internal static bool HasScene(string name) { return s_Scenes.ContainsKey(name); }

		internal static int SceneIndex(string name) { return s_SceneOrder.IndexOf(name); }

		internal static string SceneName(int index)
		{
			return index >= 0 && index < s_SceneOrder.Count ? s_SceneOrder[index] : null;
		}

		internal static void RequestScene(string name, AsyncOperation operation)
		{
			if (s_PendingSceneOperation != null && s_PendingSceneOperation != operation) s_PendingSceneOperation.m_IsDone = true;
			s_PendingScene = name;
			s_PendingSceneOperation = operation;
		}

		static void LoadPendingScene()
		{
			string name = s_PendingScene;
			AsyncOperation operation = s_PendingSceneOperation;
			s_PendingScene = null;
			s_PendingSceneOperation = null;

			foreach (GameObject root in s_Roots.ToArray())
			{
				if (!root.m_Destroyed && !root.m_DontDestroyOnLoad) Lifecycle.DestroyNow(root);
			}
			Application.s_LoadedLevelName = name;
			Time.levelLoadTime = Time.time;
			try { s_Scenes[name](); }
			catch (Exception e) { Debug.LogException(e); }

			int level = SceneIndex(name);
			foreach (GameObject root in s_Roots.ToArray())
			{
				if (!root.m_Destroyed) root.BroadcastMessage("OnLevelWasLoaded", level, SendMessageOptions.DontRequireReceiver);
			}
			if (operation != null)
			{
				operation.m_Progress = 1f;
				operation.m_IsDone = true;
			}
		}

		//==== Roots

		internal static void AddRoot(GameObject go)
		{
			if (!s_Roots.Contains(go)) s_Roots.Add(go);
		}

		internal static void RemoveRoot(GameObject go) { s_Roots.Remove(go); }

		internal static int RootIndex(GameObject go) { return s_Roots.IndexOf(go); }

		internal static void SetRootIndex(GameObject go, int index)
		{
			if (!s_Roots.Remove(go)) return;
			if (index < 0) index = 0;
			if (index > s_Roots.Count) index = s_Roots.Count;
			s_Roots.Insert(index, go);
		}

		// GameObject.Find: a name, or a path "a/b/c" ("/a/b" starts at a root), among active objects.
		internal static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			bool fromRoot = name[0] == '/';
			string[] parts = name.Trim('/').Split('/');
			foreach (GameObject root in s_Roots.ToArray())
			{
				GameObject found = FindIn(root, parts, fromRoot);
				if (found != null) return found;
			}
			return null;
		}

		static GameObject FindIn(GameObject go, string[] parts, bool rootOnly)
		{
			if (go.m_Destroyed || !go.activeInHierarchy) return null;
			if (go.m_Name == parts[0])
			{
				GameObject current = go;
				for (int i = 1; i < parts.Length && current != null; i++)
				{
					GameObject next = null;
					foreach (Transform child in current.m_Transform.m_Children)
					{
						if (child.m_GameObject.m_Name == parts[i] && child.m_GameObject.activeInHierarchy) { next = child.m_GameObject; break; }
					}
					current = next;
				}
				if (current != null) return current;
			}
			if (rootOnly) return null;
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
			{
				GameObject found = FindIn(child.m_GameObject, parts, false);
				if (found != null) return found;
			}
			return null;
		}
	}
}
