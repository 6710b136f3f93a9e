// Stand-in for Photon PUN classic's views and small types (PhotonView, Photon.MonoBehaviour, PunBehaviour, PunRPC,
// PhotonPlayer, PhotonStream, ...). RPCs run at once on this client, the only player of the room.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Photon
{
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
		public PhotonView photonView => GetComponent<PhotonView>();
	}

	// PUN's callbacks as overridable methods; PhotonNetwork finds them by name like any other MonoBehaviour's.
	public class PunBehaviour : MonoBehaviour
	{
		public virtual void OnConnectedToPhoton() { }
		public virtual void OnConnectedToMaster() { }
		public virtual void OnJoinedLobby() { }
		public virtual void OnJoinedRoom() { }
		public virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient) { }
		public virtual void OnDisconnectedFromPhoton() { }
		public virtual void OnConnectionFail(DisconnectCause cause) { }
	}
}

public class PhotonView : MonoBehaviour
{
	public int ownerId;

	static readonly Dictionary<Type, MethodInfo[]> rpcMethods = new Dictionary<Type, MethodInfo[]>();

	// Any owner other than this client is absent from its one-player room, so the master holds those views.
	public bool isMine => (ownerId != 0 && ownerId == PhotonNetwork.player.ID) || PhotonNetwork.isMasterClient;

	// Every target is this client, the room's only player: the matching [PunRPC] methods run at once.
	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		if (!PhotonNetwork.connected) { Debug.LogError("[photon] RPC " + methodName + " needs a connection or offline mode"); return; }
		parameters = parameters ?? new object[0];
		bool found = false;
		foreach (var behaviour in GetComponents<MonoBehaviour>())
			foreach (var method in RpcMethods(behaviour.GetType()))
				if (method.Name == methodName && Fits(method.GetParameters(), parameters))
				{
					found = true;
					method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, parameters, null);
				}
		if (!found) Debug.LogError("[photon] " + name + " has no [PunRPC] method " + methodName + " taking " + parameters.Length + " argument(s) of those types");
	}

	static bool Fits(ParameterInfo[] ps, object[] args)
	{
		if (ps.Length != args.Length) return false;
		for (int i = 0; i < ps.Length; i++)
			if (args[i] == null ? ps[i].ParameterType.IsValueType : !ps[i].ParameterType.IsInstanceOfType(args[i])) return false;
		return true;
	}

	static MethodInfo[] RpcMethods(Type type)
	{
		if (rpcMethods.TryGetValue(type, out var found)) return found;
		var list = new List<MethodInfo>();
		for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
				.Where(m => m.IsDefined(typeof(PunRPC), false)));
		return rpcMethods[type] = list.ToArray();
	}
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public enum PhotonTargets { AllBuffered }

public enum DisconnectCause { DisconnectByClientTimeout }

public class PhotonPlayer
{
	public int ID { get; internal set; } = -1;

	// The next other player in the room; this client is alone in it.
	public PhotonPlayer GetNext() => null;
}

// Nothing is serialized between clients here: there is no other client to send to.
public interface IPunObservable
{
	void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}

public class PhotonStream
{
	readonly Queue<object> data = new Queue<object>();
	public bool isWriting { get; internal set; }
	public void SendNext(object obj) => data.Enqueue(obj);
	public object ReceiveNext() => data.Dequeue();
}

public struct PhotonMessageInfo
{
	public double timestamp { get; internal set; }
}

public class RoomInfo { }

public class RoomOptions { }

public class TypedLobby
{
	public static readonly TypedLobby Default = new TypedLobby();
}
