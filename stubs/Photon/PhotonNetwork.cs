// Stand-in for Photon PUN classic's PhotonNetwork (the game's server is not rebuilt). Offline mode runs as PUN runs it
// (a local room, connected, master); online mode is a local stand-in room in which this client is the only player
// and the master. Callbacks reach every active MonoBehaviour that has the method, by name, as PUN's are sent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class PhotonNetwork
{
	enum State { Disconnected, Connecting, ConnectedToPhoton, OnMaster, Joining, Joined }

	static State state;
	static bool offline;
	static PhotonStandInRunner runner;
	static readonly List<KeyValuePair<int, Action>> pending = new List<KeyValuePair<int, Action>>();
	static readonly PhotonPlayer local = new PhotonPlayer();
	static readonly List<GameObject> spawned = new List<GameObject>();

	public static int sendRate = 20, sendRateOnSerialize = 10;
	public static bool autoJoinLobby = true, automaticallySyncScene;

	public static bool offlineMode
	{
		get { Check(); return offline; }
		set
		{
			Check();
			if (value == offline) return;
			if (value && state != State.Disconnected) { Debug.LogError("[photon] offline mode cannot start while connected"); return; }
			pending.Clear();
			Leave();
			offline = value;
			if (!value) return;
			state = State.OnMaster;
			Send("OnConnectedToMaster");
		}
	}

	public static bool connected { get { Check(); return offline || state >= State.OnMaster; } }
	public static bool connecting { get { Check(); return !offline && state == State.Connecting; } }
	static bool inRoom { get { Check(); return state == State.Joined; } }
	public static bool isMasterClient { get { Check(); return offline || state == State.Joined; } }
	public static PhotonPlayer player { get { Check(); return local; } }
	public static PhotonPlayer masterClient => inRoom ? local : null;
	public static PhotonPlayer[] playerList => inRoom ? new[] { local } : new PhotonPlayer[0];
	public static double time => Time.time;
	public static string CloudRegion => connected && !offline ? "local" : "none";
	public static int GetPing() => connected && !offline ? 50 : 0;
	public static RoomInfo[] GetRoomList() => new RoomInfo[0];

	public static bool ConnectUsingSettings(string gameVersion)
	{
		// A new connection, unlike Reconnect, leaves for good a room whose connection was lost: its objects go too.
		if (!offline && state == State.Disconnected) DestroySpawned();
		return Dial("ConnectUsingSettings");
	}
	public static bool Reconnect() => Dial("Reconnect");

	public static void Disconnect()
	{
		Check();
		if (!offline && state == State.Disconnected) return;
		offline = false;
		pending.Clear();
		Leave();
		DestroySpawned();
		Later(1, () => Send("OnDisconnectedFromPhoton"));
	}

	// Leaving the room destroys what was instantiated over the network, as PUN cleans up on leaving.
	static void DestroySpawned()
	{
		foreach (var go in spawned) if (go != null) UnityEngine.Object.Destroy(go);
		spawned.Clear();
	}

	/// <summary>The stand-in's host hook (the start's `drop` command): the connection to the server is lost.</summary>
	public static void DropConnection()
	{
		Check();
		if (offline || state == State.Disconnected) { Debug.Log("[photon] no server connection to drop"); return; }
		pending.Clear();
		Leave();
		Send("OnConnectionFail", DisconnectCause.DisconnectByClientTimeout);
		Send("OnDisconnectedFromPhoton");
	}

	public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) => Join(true);
	public static bool CreateRoom(string roomName) => Join(true);
	public static bool JoinRandomRoom() => Join(false);
	public static bool ReJoinRoom(string roomName) => Join(false);

	// The only player is the master already; there is no other player to hand the role to.
	public static bool SetMasterClient(PhotonPlayer masterClientPlayer) => masterClientPlayer != null && masterClientPlayer == masterClient;

	// Buffered RPCs are kept for players who join later; nobody else joins this room, so nothing is kept.
	public static void RemoveRPCs(PhotonView targetPhotonView) { }

	public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data = null)
		=> Spawn(prefabName, position, rotation, local.ID);

	public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
	{
		if (!isMasterClient) { Debug.LogError("[photon] InstantiateSceneObject is for the master client only"); return null; }
		return Spawn(prefabName, position, rotation, 0);
	}

	public static void Destroy(GameObject targetGo) => UnityEngine.Object.Destroy(targetGo);

	static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, int ownerId)
	{
		if (!inRoom) { Debug.LogError("[photon] cannot instantiate " + prefabName + " outside a room"); return null; }
		var prefab = Resources.Load<GameObject>(prefabName);
		if (prefab == null) { Debug.LogError("[photon] no prefab named " + prefabName + " in Resources"); return null; }
		var copy = UnityEngine.Object.Instantiate(prefab, position, rotation);
		foreach (var view in copy.GetComponentsInChildren<PhotonView>(true))
		{
			view.ownerId = ownerId;
		}
		spawned.Add(copy);
		return copy;
	}

	static bool Dial(string call)
	{
		Check();
		if (offline || state != State.Disconnected) { Debug.LogWarning("[photon] " + call + " ignored: only possible while disconnected (now " + (offline ? "offline" : state.ToString()) + ")"); return false; }
		state = State.Connecting;
		Later(1, () => { state = State.ConnectedToPhoton; Send("OnConnectedToPhoton"); });
		Later(2, () => { state = State.OnMaster; Send("OnConnectedToMaster"); });
		return true;
	}

	static bool Join(bool create)
	{
		Check();
		if (state != State.OnMaster) { Debug.LogError("[photon] a room can be joined only on the master server (after OnConnectedToMaster); now " + state); return false; }
		if (offline) Enter(create);
		else { state = State.Joining; Later(1, () => Enter(create)); }
		return true;
	}

	static void Enter(bool created)
	{
		state = State.Joined;
		local.ID = 1;
		if (created) Send("OnCreatedRoom");
		Send("OnJoinedRoom");
	}

	static void Leave()
	{
		state = State.Disconnected;
		local.ID = -1;
	}

	static void Later(int frames, Action action) => pending.Add(new KeyValuePair<int, Action>(Time.frameCount + frames, action));

	internal static void RunPending()
	{
		for (int i = 0; i < pending.Count; i++)
		{
			if (pending[i].Key > Time.frameCount) continue;
			var action = pending[i].Value;
			pending.RemoveAt(i--);
			action();
		}
	}

	// The hidden runner does the per-frame work; when it is gone (EngineLoop.Reset) the stand-in starts afresh.
	static void Check()
	{
		if (runner != null) return;
		offline = false;
		pending.Clear();
		spawned.Clear();
		Leave();
		var go = new GameObject("PhotonStandIn");
		UnityEngine.Object.DontDestroyOnLoad(go);
		runner = go.AddComponent<PhotonStandInRunner>();
	}

	static void Send(string methodName, params object[] args)
	{
		foreach (var behaviour in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
		{
			if (behaviour == null) continue;
			for (var type = behaviour.GetType(); type != typeof(MonoBehaviour) && type != null; type = type.BaseType)
			{
				var method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
				if (method == null) continue;
				method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, args, null);
				break;
			}
		}
	}
}

class PhotonStandInRunner : MonoBehaviour
{
	void Update() => PhotonNetwork.RunPending();
}
