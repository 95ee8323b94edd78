// Stand-in of the engine's networking: game processes on this machine talk over TCP on loopback.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine
{
	public enum RPCMode { Server, Others, OthersBuffered, All, AllBuffered }
	public enum NetworkConnectionError { NoError, ConnectionFailed, TooManyConnectedPlayers, CreateSocketOrThreadFailure }
	public enum NetworkDisconnection { LostConnection, Disconnected }
	public enum ConnectionTesterStatus { Error = -2, Undetermined = -1, PublicIPIsConnectable = 0, PublicIPPortBlocked, PublicIPNoServerStarted, LimitedNATPunchthroughPortRestricted, LimitedNATPunchthroughSymmetric, NATpunchthroughFullCone, NATpunchthroughAddressRestrictedCone }
	[AttributeUsage(AttributeTargets.Method)] public class RPC : Attribute { }

	/// <summary>A player: 0 is the server, clients count from 1.</summary>
	public struct NetworkPlayer
	{
		internal int index;
		public string ipAddress { get { return "127.0.0.1"; } }
		public int port;
		public string guid;
		public override string ToString() { return index.ToString(); }
	}
	public struct NetworkMessageInfo { public NetworkPlayer sender; public double timestamp; }

	/// <summary>Writes to or reads from the bytes of one state message.</summary>
	public class BitStream
	{
		internal BinaryWriter w;
		internal BinaryReader r;
		public bool isWriting { get { return w != null; } }
		public bool isReading { get { return r != null; } }
		public void Serialize(ref float f) { if (w != null) w.Write(f); else f = r.ReadSingle(); }
		public void Serialize(ref int i) { if (w != null) w.Write(i); else i = r.ReadInt32(); }
		public void Serialize(ref bool b) { if (w != null) w.Write(b); else b = r.ReadBoolean(); }
		public void Serialize(ref Vector3 v) { Serialize(ref v.x); Serialize(ref v.y); Serialize(ref v.z); }
		public void Serialize(ref Quaternion q) { Serialize(ref q.x); Serialize(ref q.y); Serialize(ref q.z); Serialize(ref q.w); }
	}

	/// <summary>Scene views are known by their object's name path, instantiated ones by the id their owner gave.</summary>
	public class NetworkView : Behaviour
	{
		public bool isMine = true;
		public Component observed;
		internal string id;
		internal string Id { get { return id ?? Path(transform); } }
		static string Path(Transform t) { return t.parent ? Path(t.parent) + "/" + t.name : t.name; }

		public void RPC(string name, RPCMode mode, params object[] args)
		{
			if (mode == RPCMode.All || mode == RPCMode.AllBuffered || (mode == RPCMode.Server && Network.isServer)) Invoke(name, args);
			if (mode == RPCMode.Server && Network.isServer) return;
			byte[] data = Network.Message('R', w => { w.Write(Id); w.Write(name); w.Write((byte)mode); w.Write(Network.me); w.Write(args.Length); foreach (object a in args) Network.WriteArg(w, a); });
			Network.SendAll(data, null);
			if (Network.isServer && (mode == RPCMode.OthersBuffered || mode == RPCMode.AllBuffered)) Network.Buffer(Network.me, 0, data);
		}

		internal void Invoke(string name, object[] args)
		{
			foreach (Component c in go.components.ToArray()) if (c is MonoBehaviour && !c.destroyed) Host.Call((MonoBehaviour)c, name, args.Length > 0 ? args[0] : null, args);
		}
	}

	public static class MasterServer
	{
		public static string ipAddress;
		/// <summary>
		/// Only these two fields exist. Unity's MasterServer also provides host registration and
		/// host lists, which this stub does not.
		/// </summary>
		public static int port;
	}

	public static class Network
	{
		internal class Peer { public TcpClient tcp; public NetworkPlayer player; }
		class Buffered { public int sender, group; public byte[] data; }

		public static string natFacilitatorIP, proxyIP, connectionTesterIP;
		public static int natFacilitatorPort, proxyPort, connectionTesterPort;
		public static bool useProxy;
		/// <summary>What the connection tests report; a test may set another.</summary>
		public static ConnectionTesterStatus testStatus = ConnectionTesterStatus.PublicIPIsConnectable;
		public static bool havePublicAddress = true;
		public static bool isServer { get; private set; }
		public static bool isClient { get; private set; }
		/// <summary>
		/// The guid is the server's port or the client's index rather than a unique identifier as
		/// in Unity.
		/// </summary>
		public static NetworkPlayer player { get { return new NetworkPlayer { index = me, port = isServer ? serverPort : 0, guid = isServer ? serverPort.ToString() : me.ToString() }; } }
		public static NetworkPlayer[] connections { get { return peers.Select(p => p.player).ToArray(); } }

		internal static int me;
		static int serverPort, lastIndex, lastView, session;
		static float nextState;
		static TcpListener listener;
		static readonly List<Peer> peers = new List<Peer>();
		static readonly List<Buffered> buffer = new List<Buffered>();
		static readonly List<KeyValuePair<int, GameObject>> spawned = new List<KeyValuePair<int, GameObject>>();
		static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();

		public static bool HavePublicAddress() { return havePublicAddress; }
		/// <summary>
		/// Both tests return the settable testStatus at once and ignore forceTest, whereas Unity
		/// runs a real test and reports Undetermined until it finishes.
		/// </summary>
		public static ConnectionTesterStatus TestConnection(bool forceTest = false) { return testStatus; }
		public static ConnectionTesterStatus TestConnectionNAT() { return testStatus; }

		/// <summary>Handles the queued messages on the main thread (not past a pending level load), then sends the observed state.</summary>
		internal static void Poll()
		{
			Action a;
			while (Application.pendingLevel == null && queue.TryDequeue(out a)) a();
			if (Time.time < nextState || peers.Count == 0) return;
			// State goes out at a fixed ten times a second, whereas Unity paces it by
			// Network.sendRate.
			nextState = Time.time + 0.1f;
			foreach (NetworkView v in Object.FindObjectsOfType(typeof(NetworkView)))
			{
				MonoBehaviour observed = v.observed as MonoBehaviour;
				// Only a MonoBehaviour is synced, through its OnSerializeNetworkView. An observed
				// Transform, Rigidbody or Animation, which Unity syncs by itself, is skipped here.
				if (!v.isMine || !observed) continue;
				MemoryStream ms = new MemoryStream();
				BitStream s = new BitStream { w = new BinaryWriter(ms) };
				Host.Call(observed, "OnSerializeNetworkView", s, s, Info(player));
				s.w.Flush();
				SendAll(Message('S', w => { w.Write(v.Id); w.Write(ms.ToArray()); }), null);
			}
		}

		static NetworkMessageInfo Info(NetworkPlayer sender) { return new NetworkMessageInfo { sender = sender, timestamp = Time.time }; }
		static void Raise(string message, object arg = null) { foreach (GameObject g in Host.Live()) g.SendMessage(message, arg); }

		public static NetworkConnectionError InitializeServer(int connections, int port, bool useNat)
		{
			Disconnect();
			// The listener binds to loopback only and ignores the connections limit and useNat,
			// whereas Unity accepts remote players and refuses players beyond the limit.
			try { listener = new TcpListener(IPAddress.Loopback, port); listener.Start(); }
			catch (SocketException) { listener = null; return NetworkConnectionError.CreateSocketOrThreadFailure; }
			isServer = true;
			me = lastIndex = 0;
			serverPort = port;
			TcpListener l = listener;
			int s = session;
			Background(() => { for (;;) { TcpClient c = l.AcceptTcpClient(); queue.Enqueue(() => Accepted(c, s)); } });
			queue.Enqueue(() => Raise("OnServerInitialized", player));
			return NetworkConnectionError.NoError;
		}

		static void Accepted(TcpClient c, int s)
		{
			if (s != session || !isServer) { c.Close(); return; }
			Peer p = new Peer { tcp = c, player = new NetworkPlayer { index = ++lastIndex, port = ((IPEndPoint)c.Client.RemoteEndPoint).Port, guid = lastIndex.ToString() } };
			peers.Add(p);
			Read(p);
			Send(p, Message('W', w => w.Write(p.player.index)));
			foreach (Buffered b in buffer) Send(p, b.data);
			Raise("OnPlayerConnected", p.player);
		}

		/// <summary>Every address given is this machine: the stand-in always dials 127.0.0.1.</summary>
		public static NetworkConnectionError Connect(string[] addresses, int port) { return Connect("127.0.0.1", port); }
		/// <summary>A server's guid is its port number.</summary>
		public static NetworkConnectionError Connect(string guid) { int port; return Connect("127.0.0.1", int.TryParse(guid, out port) ? port : 0); }
		/// <summary>
		/// The address is ignored and loopback is always dialled, whereas Unity connects to the
		/// given host.
		/// </summary>
		public static NetworkConnectionError Connect(string address, int port)
		{
			Disconnect();
			int s = session;
			Background(() =>
			{
				TcpClient c = new TcpClient();
				try { c.Connect(IPAddress.Loopback, port); }
				catch (Exception) { c.Close(); queue.Enqueue(() => { if (s == session) Raise("OnFailedToConnect", NetworkConnectionError.ConnectionFailed); }); return; }
				queue.Enqueue(() =>
				{
					if (s != session) { c.Close(); return; }
					Peer p = new Peer { tcp = c, player = new NetworkPlayer { index = 0, port = port, guid = port.ToString() } };
					peers.Add(p);
					Read(p);
				});
			});
			return NetworkConnectionError.NoError;
		}

		/// <summary>Closes the connections; only the peers that remain hear of it.</summary>
		public static void Disconnect()
		{
			session++;
			if (listener != null) listener.Stop();
			listener = null;
			foreach (Peer p in peers) p.tcp.Close();
			peers.Clear();
			buffer.Clear();
			isServer = isClient = false;
			me = 0;
		}

		public static void RemoveRPCs(NetworkPlayer player, int group) { buffer.RemoveAll(b => b.sender == player.index && b.group == group); }

		public static void DestroyPlayerObjects(NetworkPlayer player)
		{
			foreach (KeyValuePair<int, GameObject> s in spawned) if (s.Key == player.index) Object.Destroy(s.Value);
			spawned.RemoveAll(s => s.Key == player.index || !s.Value);
		}

		/// <summary>Makes the copy here, owned by this player, and by the prefab's name on the peers.</summary>
		public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
		{
			GameObject source = prefab is Component ? ((Component)prefab).gameObject : (GameObject)prefab;
			string id = me + "." + ++lastView;
			byte[] data = Message('I', w => { w.Write(source.name); w.Write(id); w.Write(me); w.Write(group); WriteArg(w, position); WriteArg(w, rotation); });
			SendAll(data, null);
			if (isServer) Buffer(me, group, data);
			Object copy = Object.Instantiate(prefab, position, rotation);
			Spawned(copy is Component ? ((Component)copy).gameObject : (GameObject)copy, id, player);
			return copy;
		}

		static void Spawned(GameObject go, string id, NetworkPlayer owner)
		{
			int i = 0;
			foreach (NetworkView v in go.GetComponentsInChildren(typeof(NetworkView))) { v.id = id + "#" + i++; v.isMine = owner.index == me; }
			spawned.Add(new KeyValuePair<int, GameObject>(owner.index, go));
			go.SendMessage("OnNetworkInstantiate", Info(owner));
		}

		internal static void Buffer(int sender, int group, byte[] data) { buffer.Add(new Buffered { sender = sender, group = group, data = data }); }

		static void Handle(Peer from, byte[] data)
		{
			if (!peers.Contains(from)) return;
			BinaryReader r = new BinaryReader(new MemoryStream(data));
			char kind = (char)r.ReadByte();
			if (kind == 'W') { me = r.ReadInt32(); isClient = true; Raise("OnConnectedToServer"); }
			else if (kind == 'R')
			{
				NetworkView v = View(r.ReadString());
				string name = r.ReadString();
				RPCMode mode = (RPCMode)r.ReadByte();
				int sender = r.ReadInt32();
				object[] args = new object[r.ReadInt32()];
				for (int i = 0; i < args.Length; i++) args[i] = ReadArg(r);
				if (isServer && mode != RPCMode.Server) SendAll(data, from);
				if (isServer && (mode == RPCMode.OthersBuffered || mode == RPCMode.AllBuffered)) Buffer(sender, 0, data);
				if (v) v.Invoke(name, args);
			}
			else if (kind == 'I')
			{
				string prefab = r.ReadString(), id = r.ReadString();
				int owner = r.ReadInt32(), group = r.ReadInt32();
				Vector3 position = (Vector3)ReadArg(r);
				Quaternion rotation = (Quaternion)ReadArg(r);
				if (isServer) { SendAll(data, from); Buffer(owner, group, data); }
				GameObject source;
				if (!Host.prefabs.TryGetValue(prefab, out source)) { Debug.Log("Network.Instantiate: no prefab " + prefab); return; }
				Spawned((GameObject)Object.Instantiate(source, position, rotation), id, owner == from.player.index ? from.player : new NetworkPlayer { index = owner });
			}
			else if (kind == 'S')
			{
				NetworkView v = View(r.ReadString());
				if (isServer) SendAll(data, from);
				MonoBehaviour observed = v ? v.observed as MonoBehaviour : null;
				if (!observed) return;
				BitStream s = new BitStream { r = r };
				Host.Call(observed, "OnSerializeNetworkView", s, s, Info(from.player));
			}
		}

		static NetworkView View(string id) { return Object.FindObjectsOfType(typeof(NetworkView)).Cast<NetworkView>().FirstOrDefault(v => v.Id == id); }

		/// <summary>The connection ended: the player left, or (on a client) the server did.</summary>
		static void Close(Peer p)
		{
			if (!peers.Remove(p)) return;
			p.tcp.Close();
			bool server = isServer;
			Raise("OnPlayerDisconnected", p.player);
			if (server) return;
			isClient = false;
			// A client always gets Disconnected here, even when the link simply dropped, whereas
			// Unity passes LostConnection in that case.
			Raise("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
		}

		static void Background(Action work) { new Thread(() => { try { work(); } catch (Exception) { } }) { IsBackground = true }.Start(); }

		/// <summary>Frames are an int length and the message bytes, read on a background thread and queued.</summary>
		static void Read(Peer p)
		{
			NetworkStream stream = p.tcp.GetStream();
			Background(() =>
			{
				BinaryReader r = new BinaryReader(stream);
				try { for (;;) { int n = r.ReadInt32(); byte[] data = r.ReadBytes(n); if (data.Length < n) break; queue.Enqueue(() => Handle(p, data)); } }
				finally { queue.Enqueue(() => Close(p)); }
			});
		}

		internal static byte[] Message(char kind, Action<BinaryWriter> fill)
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter w = new BinaryWriter(ms);
			w.Write(0);
			w.Write((byte)kind);
			fill(w);
			w.Flush();
			byte[] data = ms.ToArray();
			BitConverter.GetBytes(data.Length - 4).CopyTo(data, 0);
			return data;
		}

		static void Send(Peer p, byte[] data) { try { p.tcp.GetStream().Write(data, 0, data.Length); } catch (Exception) { } }
		internal static void SendAll(byte[] data, Peer except) { foreach (Peer p in peers) if (p != except) Send(p, data); }

		internal static void WriteArg(BinaryWriter w, object a)
		{
			if (a is int) { w.Write('i'); w.Write((int)a); }
			else if (a is float) { w.Write('f'); w.Write((float)a); }
			else if (a is bool) { w.Write('b'); w.Write((bool)a); }
			else if (a is Vector3) { Vector3 v = (Vector3)a; w.Write('v'); new BitStream { w = w }.Serialize(ref v); }
			else if (a is Quaternion) { Quaternion q = (Quaternion)a; w.Write('q'); new BitStream { w = w }.Serialize(ref q); }
			else { w.Write('s'); w.Write(a == null ? string.Empty : a.ToString()); }
		}

		static object ReadArg(BinaryReader r)
		{
			switch (r.ReadChar())
			{
				case 'i': return r.ReadInt32();
				case 'f': return r.ReadSingle();
				case 'b': return r.ReadBoolean();
				case 'v': return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
				case 'q': return new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
				default: return r.ReadString();
			}
		}
	}
}
