// The start: the short program that does the engine's host part (GUIDE.md, "The start"). It starts the
// server stand-in unless GAME_SERVER_URL names a server, registers the scene list, loads "Title" and runs
// frames, reading typed commands from standard input between frames.
using System;
using System.Collections.Concurrent;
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

	// Runs one command line; false on quit.
	static bool Execute(string line)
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
		GameObject found = GameObject.Find(path);
		if (found == null)
		{
			Console.WriteLine("not found: " + path);
		}
		return found;
	}

	// An object under the UI root is clicked as NGUI would; a field object is tapped through FingerGestures.
	static void Tap(GameObject target)
	{
		if (target == null)
		{
			return;
		}
		for (Transform node = target.transform; node != null; node = node.parent)
		{
			if (Get<UIRoot>(node.gameObject) != null)
			{
				if (!UICamera.Tap(target))
				{
					Console.WriteLine("tap refused (inactive, disabled or input locked)");
				}
				return;
			}
		}
		if (!FingerGestures.RaiseTap(target, Vector2.zero))
		{
			Console.WriteLine("tap refused (input locked or on the UI)");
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
