// The start: the short program that does the engine's host part (GUIDE.md, "The start"). It starts the
// server stand-in unless GAME_SERVER_URL names a server, registers the scene list, loads "Title" and runs
// frames, reading typed commands from standard input between frames.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using UnityEngine;

public static class Program
{
	static readonly BlockingCollection<string> commands = new BlockingCollection<string>();
	static float waitUntil;

	public static int Main(string[] args)
	{
		string url = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
		if (string.IsNullOrEmpty(url))
		{
			url = GameServer.Server.Start(0);
		}
		Net.HTTP.BaseUrl = url;
		Net.HTTP.AssetBaseUrl = url;
		Scenes.Register();
		Application.LoadLevel("Title");

		Thread reader = new Thread(() => {
			string line;
			while ((line = Console.In.ReadLine()) != null)
			{
				commands.Add(line);
			}
		});
		reader.IsBackground = true;
		reader.Start();

		while (!EngineLoop.QuitRequested)
		{
			EngineLoop.RunFrame();
			Thread.Sleep(15);
			if (Time.realtimeSinceStartup < waitUntil)
			{
				continue;
			}
			string command;
			while (Time.realtimeSinceStartup >= waitUntil && commands.TryTake(out command))
			{
				if (!Execute(command.Trim()))
				{
					return 0;
				}
			}
		}
		return 0;
	}

	// How long the host's `press` holds the finger down, in seconds.
	const float PressSeconds = 1f;

	// Runs one command line; false on quit.
	public static bool Execute(string line)
	{
		if (line.Length == 0 || line.StartsWith("#"))
		{
			return true;
		}
		Console.WriteLine("> " + line);
		string[] words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		switch (words[0])
		{
		case "quit":
			return false;
		case "wait":
			waitUntil = Time.realtimeSinceStartup + float.Parse(words[1], CultureInfo.InvariantCulture);
			break;
		case "send":
			string[] send = line.Split(new[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
			GameObject target = Find(send[1]);
			UIToggle toggle = target != null ? Get<UIToggle>(target) : null;
			if (toggle != null)
			{
				// A tab: switched on as its click does, then its onChange's method runs on the view above it.
				toggle.value = true;
				UIToggle.current = toggle;
				target.SendMessageUpwards(send[2]);
				UIToggle.current = null;
			}
			else if (target != null)
			{
				if (send.Length > 3)
				{
					target.SendMessage(send[2], send[3]);
				}
				else
				{
					target.SendMessage(send[2]);
				}
			}
			break;
		case "tap":
			Tap(Find(line.Substring(4).Trim()));
			break;
		case "type":
			string[] pathAndText = words.Length > 2 ? new[] { words[1], words[2] } : new[] { words[1], "" };
			GameObject inputObject = Find(pathAndText[0]);
			UIInput input = inputObject != null ? Get<UIInput>(inputObject) : null;
			if (input == null)
			{
				Console.WriteLine("no UIInput at " + pathAndText[0]);
				break;
			}
			input.value = pathAndText[1];
			input.Submit();
			break;
		case "drag":
			Drag(Array.ConvertAll(line.Substring(4).Split("->"), path => Find(path.Trim())));
			break;
		case "press":
			GameObject pressed = Find(line.Substring(5).Trim());
			if (pressed != null && !FingerGestures.RaisePress(pressed, ScreenPoint(pressed), PressSeconds))
			{
				Console.WriteLine("press refused (input locked or on the UI)");
			}
			waitUntil = Time.realtimeSinceStartup + PressSeconds + 0.1f;
			break;
		case "back":
			Input.PressKey(KeyCode.Escape);
			break;
		case "show":
			Show(words.Length > 1 ? line.Substring(5).Trim() : null);
			break;
		default:
			Console.WriteLine("unknown command: " + words[0]);
			break;
		}
		return true;
	}

	static GameObject Find(string path)
	{
		GameObject found = path.Contains('#') ? FindNth(path) : GameObject.Find(path);
		if (found == null)
		{
			Console.WriteLine("not found: " + path);
		}
		return found;
	}

	// A path as GameObject.Find takes it, where NAME#N is the N-th (from 1) active child named NAME among its
	// siblings.
	static GameObject FindNth(string path)
	{
		string[] names = path.Trim('/').Split('/');
		List<Transform> roots = new List<Transform>();
		foreach (GameObject root in EngineLoop.Roots)
		{
			roots.Add(root.transform);
		}
		return FindNth(roots, names, 0, !path.StartsWith("/"));
	}

	static GameObject FindNth(List<Transform> siblings, string[] names, int depth, bool anywhere)
	{
		string[] nameAndN = names[depth].Split('#');
		int n = nameAndN.Length > 1 ? int.Parse(nameAndN[1], CultureInfo.InvariantCulture) : 1;
		List<Transform> active = siblings.FindAll(t => t.gameObject.activeInHierarchy);
		List<Transform> named = active.FindAll(t => t.name == nameAndN[0]);
		if (n >= 1 && n <= named.Count)
		{
			GameObject found = depth == names.Length - 1 ? named[n - 1].gameObject : FindNth(Children(named[n - 1]), names, depth + 1, false);
			if (found != null)
			{
				return found;
			}
		}
		if (anywhere)
		{
			foreach (Transform sibling in active)
			{
				GameObject found = FindNth(Children(sibling), names, 0, true);
				if (found != null)
				{
					return found;
				}
			}
		}
		return null;
	}

	static List<Transform> Children(Transform parent)
	{
		List<Transform> children = new List<Transform>();
		for (int i = 0; i < parent.childCount; i++)
		{
			children.Add(parent.GetChild(i));
		}
		return children;
	}

	static bool OnUI(GameObject target)
	{
		for (Transform node = target.transform; node != null; node = node.parent)
		{
			if (Get<UIRoot>(node.gameObject) != null)
			{
				return true;
			}
		}
		return false;
	}

	// Where an object is on the screen: through the UI camera under the UI root, else the field's camera.
	static Vector2 ScreenPoint(GameObject target)
	{
		Camera camera = OnUI(target) ? UICamera.mainCamera : Camera.main;
		return camera != null ? (Vector2)camera.WorldToScreenPoint(target.transform.position) : Vector2.zero;
	}

	// A finger goes down on the first object, passes over the others and lifts on the last: an item of the
	// UI is dragged out as NGUI drags it, and FingerGestures follows the finger over the field.
	static void Drag(GameObject[] over)
	{
		if (over.Length < 2 || Array.IndexOf(over, null) >= 0)
		{
			return;
		}
		Vector2[] at = Array.ConvertAll(over, ScreenPoint);
		GameObject item = OnUI(over[0]) ? over[0] : null;
		if (item != null && !UICamera.BeginDrag(item, at[at.Length - 1] - at[0]))
		{
			Console.WriteLine("drag refused (inactive, disabled or input locked)");
			return;
		}
		if (!FingerGestures.RaiseDrag(over, at))
		{
			Console.WriteLine("drag not followed on the field (input locked or on the UI)");
		}
		if (item != null)
		{
			UICamera.EndDrag(item, OnUI(over[over.Length - 1]) ? over[over.Length - 1] : null);
		}
	}

	// An object under the UI root is clicked as NGUI would; a field object is tapped through FingerGestures.
	static void Tap(GameObject target)
	{
		if (target == null)
		{
			return;
		}
		if (OnUI(target))
		{
			if (!UICamera.Tap(target))
			{
				Console.WriteLine("tap refused (inactive, disabled or input locked)");
			}
			return;
		}
		if (!FingerGestures.RaiseTap(target, Vector2.zero))
		{
			Console.WriteLine("tap refused (input locked, on the UI or its collider off)");
		}
	}

	// A component the object has; unlike GetComponent, it never adds one to a placeholder.
	static T Get<T>(GameObject gameObject) where T : Component
	{
		T[] found = gameObject.GetComponents<T>();
		return found.Length > 0 ? found[0] : null;
	}

	static void Show(string path)
	{
		StringBuilder text = new StringBuilder();
		if (path != null)
		{
			GameObject root = Find(path);
			if (root != null)
			{
				Show(root.transform, 0, text);
			}
		}
		else
		{
			foreach (GameObject root in EngineLoop.Roots)
			{
				if (Get<UIRoot>(root) != null)
				{
					Show(root.transform, 0, text);
				}
			}
		}
		Console.Write(text.ToString());
	}

	static void Show(Transform node, int depth, StringBuilder text)
	{
		if (!node.gameObject.activeSelf)
		{
			return;
		}
		text.Append(' ', depth * 2).Append(node.name);
		UILabel label = Get<UILabel>(node.gameObject);
		if (label != null)
		{
			text.Append(" \"").Append(label.text).Append('"');
		}
		UISprite sprite = Get<UISprite>(node.gameObject);
		if (sprite != null && !string.IsNullOrEmpty(sprite.spriteName))
		{
			text.Append(" [").Append(sprite.spriteName).Append(']');
		}
		text.AppendLine();
		for (int i = 0; i < node.childCount; i++)
		{
			Show(node.GetChild(i), depth + 1, text);
		}
	}
}
