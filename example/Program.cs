// The start: what the Unity player does. It loads the scene, then takes the player's input as commands on stdin, one
// a line (each echoed): pointer and key input, waiting (the frame loop runs), `show` (the texts on the screen), `drop`
// (the network connection is lost) and `quit` (also at the end of the input). A PATH is an object's path as `show`
// prints it: names from a root, with [i] after a name that more than one active sibling has.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Program
{
	public static void Main()
	{
		Scene.Load();
		EngineLoop.Step();
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line[0] == '#') continue;
			Console.WriteLine("> " + line);
			try { if (!Run(line)) return; }
			catch (Exception e) { Console.WriteLine("error: " + e.Message); }
		}
		EngineLoop.Quit();
	}

	static bool Run(string line)
	{
		var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		string rest = line.Substring(words[0].Length).Trim();
		switch (words[0])
		{
			case "wait": EngineLoop.Run(Number(rest)); return true;
			case "show": Walk(Roots(), ""); return true;
			case "quit": EngineLoop.Quit(); return false;
			case "drop": PhotonNetwork.DropConnection(); break;
			case "axis": EngineLoop.SetAxis(words[1], Number(words[2])); break;
			case "type": EngineLoop.Type(Find(words[1]), rest.Substring(words[1].Length).Trim()); break;
			case "drag":
				var go = Find(string.Join(" ", words.Skip(1).Take(words.Length - 3)));
				EngineLoop.Drag(go, (Vector2)go.transform.position + new Vector2(Number(words[^2]), Number(words[^1])));
				break;
			case "click": EngineLoop.Click(Find(rest)); break;
			case "down": EngineLoop.PointerDown(Find(rest)); break;
			case "up": EngineLoop.PointerUp(Find(rest)); break;
			case "enter": EngineLoop.PointerEnter(Find(rest)); break;
			case "exit": EngineLoop.PointerExit(Find(rest)); break;
			default: Console.WriteLine("unknown command: " + words[0]); return true;
		}
		EngineLoop.Step();
		return true;
	}

	static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

	// The screen: every active Text that shows something, in the order of the hierarchy.
	static void Walk(List<Transform> level, string prefix)
	{
		foreach (var t in level)
		{
			string path = prefix + Name(t, level);
			if (t.GetComponent<Text>() is Text text && text.enabled && text.text.Length > 0)
				Console.WriteLine(path + ": " + text.text.Replace("\n", " / "));
			Walk(Kids(t), path + "/");
		}
	}

	static GameObject Find(string path)
	{
		Transform found = null;
		var level = Roots();
		foreach (var part in path.Split('/'))
		{
			found = level.FirstOrDefault(t => Name(t, level) == part) ?? level.FirstOrDefault(t => t.name == part);
			if (found == null) throw new ArgumentException("no active object at " + path);
			level = Kids(found);
		}
		return found.gameObject;
	}

	static List<Transform> Roots() => Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).ToList();
	static List<Transform> Kids(Transform t) => Enumerable.Range(0, t.childCount).Select(t.GetChild).Where(k => k.gameObject.activeSelf).ToList();

	static string Name(Transform t, List<Transform> level)
	{
		var same = level.Where(s => s.name == t.name).ToList();
		return same.Count > 1 ? t.name + "[" + same.IndexOf(t) + "]" : t.name;
	}
}
