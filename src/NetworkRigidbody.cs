using UnityEngine;

/// <summary>
/// On the car. The owner writes its position, rotation and velocity; the remote copy, while this
/// script is active, moves toward the last state it read.
/// </summary>
[System.Serializable]
public class NetworkRigidbody : MonoBehaviour {
	private Vector3 position;
	private Quaternion rotation = Quaternion.identity;
	private Vector3 velocity;
	private bool received;

	public virtual void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info) {
		Vector3 pos = transform.position;
		Quaternion rot = transform.rotation;
		Vector3 vel = rigidbody ? rigidbody.velocity : Vector3.zero;
		stream.Serialize(ref pos);
		stream.Serialize(ref rot);
		stream.Serialize(ref vel);
		if (stream.isReading) {
			position = pos;
			rotation = rot;
			velocity = vel;
			received = true;
		}
	}

	public virtual void Update() {
		if (!received) return;
		transform.position = Vector3.Lerp(transform.position, position, Time.deltaTime * 10);
		transform.rotation = Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime * 10);
		if (rigidbody) rigidbody.velocity = velocity;
	}
}
