// The shared fixture: each test starts the example's scene afresh (EngineLoop.Reset, its own SNAKE_DATA_PATH, the
// log captured), then drives it as the start's host commands do and reads what the screen shows.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Snake.Managers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class G
{
	public const string Menu = "Canvas/MainMenu/", UI = "Bob1/SnakeUI/";
	public static string Dir;
	public static StringWriter Log;

	/// <summary>A new profile folder (with these files in it, if given), then the scene.</summary>
	public static void Start(string save = null, string prefs = null)
	{
		if (Dir != null) Directory.Delete(Dir, true);
		Dir = Path.Combine(Path.GetTempPath(), "snake-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Dir);
		Environment.SetEnvironmentVariable("SNAKE_DATA_PATH", Dir);
		if (save != null) File.WriteAllText(Path.Combine(Dir, "SaveData.json"), save);
		if (prefs != null) File.WriteAllText(Path.Combine(Dir, "PlayerPrefs.json"), prefs);
		Restart();
	}

	/// <summary>The game started again on the same profile folder.</summary>
	public static void Restart()
	{
		EngineLoop.Reset();
		Log = new StringWriter();
		Console.SetOut(Log);
		Scene.Load();
		EngineLoop.Step();
	}

	public static void Named(string prefs = null) => Start("{\"userName\":\"Bob\"}", prefs);

	public static GameObject Go(string path) => GameObject.Find(path) ?? throw new Xunit.Sdk.XunitException("no active " + path);
	public static bool Shown(string path) => GameObject.Find(path) != null;
	public static string Text(string path) => Go(path).GetComponent<Text>().text;
	public static T Get<T>(string path) => Go(path).GetComponent<T>();
	/// <summary>The i-th child of that object (siblings of one name, as the store's items), or a child of it.</summary>
	public static GameObject Kid(string path, int i, string child = null)
	{
		var kid = Go(path).transform.GetChild(i);
		return (child == null ? kid : kid.Find(child)).gameObject;
	}

	public static void Click(string path) => Click(Go(path));
	public static void Click(GameObject go) { EngineLoop.Click(go); EngineLoop.Step(); }
	public static void Down(string path) { EngineLoop.PointerDown(Go(path)); EngineLoop.Step(); }
	public static void Up(string path) { EngineLoop.PointerUp(Go(path)); EngineLoop.Step(); }
	public static void Run(float seconds) => EngineLoop.Run(seconds);

	/// <summary>Runs the frame loop until done holds (at most max seconds of game time).</summary>
	public static void Until(Func<bool> done, float max, string what)
	{
		for (float t = 0; !done(); t += EngineLoop.FrameTime)
		{
			if (t > max) throw new Xunit.Sdk.XunitException("not within " + max + " s: " + what);
			EngineLoop.Step();
		}
	}

	/// <summary>From the main menu, PLAY OFFLINE (or ONLINE) until the player's snake is in the arena. The scene's
	/// AI count (30) is kept only where a test needs the AI snakes; the others play alone, out of their way.</summary>
	public static void Play(bool online = false, int ais = 0)
	{
		UnityEngine.Object.FindObjectOfType<AIManager>().SetCount(ais);
		Click(Menu + (online ? "PlayOnlineButton" : "PlayOfflineButton"));
		Until(() => Shown(UI + "LengthText") && !Shown("Canvas"), 30, "the match");
		Steer(-Player.transform.position);
	}

	/// <summary>The joystick pushed that way (x, z) for a moment, then let go: the head keeps the heading.</summary>
	public static void Steer(Vector3 way)
	{
		var joystick = Go(UI + "ButtonsPanel/LeftSideHolder/Joystick");
		EngineLoop.Drag(joystick, (Vector2)joystick.transform.position + new Vector2(way.x, way.z).normalized * 100);
		Run(0.2f);
		Up(UI + "ButtonsPanel/LeftSideHolder/Joystick");
	}

	/// <summary>Shortens the match: the storm's timer, a scene value (Resources/Scene.json), on the storm prefab.</summary>
	public static void MatchTime(float seconds) => SetPrivate(Resources.Load<GameObject>("Storm").GetComponent<StormManager>(), "timer", seconds);

	/// <summary>A script's private field, as the inspector or the script itself holds it.</summary>
	public static object Private(object on, string name) => PrivateField(on, name).GetValue(on);
	public static void SetPrivate(object on, string name, object value) => PrivateField(on, name).SetValue(on, value);
	static FieldInfo PrivateField(object on, string name) => on.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);

	/// <summary>The distance on the arena's plane (the camera is above it).</summary>
	public static float Flat(Vector3 a, Vector3 b) { a.y = b.y = 0; return (a - b).magnitude; }

	/// <summary>A head put there, facing that way (the test's arrangement of the arena).</summary>
	public static void Place(Transform head, Vector3 at, Vector3 facing) { head.position = at; head.rotation = Quaternion.LookRotation(facing); }

	public static GameManager GM => GameManager.Instance;
	public static SnakeController Player => Get<SnakeController>("Bob1/Head");
	public static SnakeController[] AIs => UnityEngine.Object.FindObjectsOfType<SnakeAI_Galdenex.Player>().Select(p => p.GetComponent<SnakeController>()).ToArray();
	public static StormManager Storm => UnityEngine.Object.FindObjectOfType<StormManager>();
	public static int Coins => GM.EconomyManager.GetCoinsAmount();
}
