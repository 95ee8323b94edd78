// Stand-in of the engine's networking (compile surface; local only for now).
using System;

namespace UnityEngine
{
	public enum RPCMode { Server, Others, OthersBuffered, All, AllBuffered }
	public enum NetworkConnectionError { NoError, ConnectionFailed, TooManyConnectedPlayers }
	public enum NetworkDisconnection { LostConnection, Disconnected }
	public enum ConnectionTesterStatus { Error = -2, Undetermined = -1, PublicIPIsConnectable = 0, PublicIPPortBlocked, PublicIPNoServerStarted, LimitedNATPunchthroughPortRestricted, LimitedNATPunchthroughSymmetric, NATpunchthroughFullCone, NATpunchthroughAddressRestrictedCone }
	[AttributeUsage(AttributeTargets.Method)] public class RPC : Attribute { }

	public struct NetworkPlayer
	{
		public string ipAddress { get { return "127.0.0.1"; } }
		public int port;
		public string guid;
	}
	public struct NetworkMessageInfo { public NetworkPlayer sender; public double timestamp; }

	public class BitStream
	{
		public bool isWriting, isReading;
		public void Serialize(ref Vector3 v) { }
		public void Serialize(ref Quaternion q) { }
	}

	public class NetworkView : Behaviour
	{
		public bool isMine = true;
		public void RPC(string name, RPCMode mode, params object[] args)
		{
			if (mode == RPCMode.All || mode == RPCMode.AllBuffered) foreach (Component c in go.components.ToArray()) if (c is MonoBehaviour) Host.Call((MonoBehaviour)c, name, args.Length > 0 ? args[0] : null, args);
		}
	}

	public static class MasterServer
	{
		public static string ipAddress;
		public static int port;
	}

	public static class Network
	{
		public static string natFacilitatorIP, proxyIP, connectionTesterIP;
		public static int natFacilitatorPort, proxyPort, connectionTesterPort;
		public static bool useProxy;
		public static ConnectionTesterStatus testStatus = ConnectionTesterStatus.PublicIPIsConnectable;
		public static NetworkPlayer player { get { return new NetworkPlayer(); } }
		internal static void Poll() { }
		public static bool HavePublicAddress() { return true; }
		public static ConnectionTesterStatus TestConnection(bool forceTest = false) { return testStatus; }
		public static ConnectionTesterStatus TestConnectionNAT() { return testStatus; }
		public static NetworkConnectionError InitializeServer(int connections, int port, bool useNat) { return NetworkConnectionError.NoError; }
		public static NetworkConnectionError Connect(string[] addresses, int port) { return NetworkConnectionError.NoError; }
		public static NetworkConnectionError Connect(string address, int port) { return NetworkConnectionError.NoError; }
		public static NetworkConnectionError Connect(string guid) { return NetworkConnectionError.NoError; }
		public static void Disconnect() { }
		public static void RemoveRPCs(NetworkPlayer player, int group) { }
		public static void DestroyPlayerObjects(NetworkPlayer player) { }
		public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
		{
			Object copy = Object.Instantiate(prefab, position, rotation);
			Transform t = copy is GameObject ? ((GameObject)copy).transform : ((Component)copy).transform;
			t.gameObject.SendMessage("OnNetworkInstantiate", new NetworkMessageInfo());
			return copy;
		}
	}
}
