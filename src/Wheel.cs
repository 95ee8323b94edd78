using UnityEngine;

/// <summary>
/// A wheel on its pivot under the car. Each physics step it looks for the ground with a short ray
/// down, grips the car against sideways slip and, when driven, drives it toward speed; the ground
/// pushes back on the motor. The splat map under the wheel tells road from dirt.
/// </summary>
[System.Serializable]
public class Wheel : MonoBehaviour {
	/// <summary>
	/// The splat map of the terrain the car is on. Its alpha is the road share, as in roadMap.
	/// </summary>
	public static Texture2D splatMap;
	public float radius = 0.4f;
	public float suspensionRange = 0.3f;
	[System.NonSerialized]
	public Car car;
	[System.NonSerialized]
	public bool driven;
	/// <summary>
	/// Speed the driven wheel turns at, in units per second at its rim; set by Car.
	/// </summary>
	[System.NonSerialized]
	public float speed;
	[System.NonSerialized]
	public bool collision;
	private float forwardGrip;
	private float sidewaysGrip;

	public virtual void FixedUpdate() {
		RaycastHit hit;
		collision = Physics.Raycast(transform.position, -transform.up, out hit, radius + suspensionRange);
		Rigidbody body = car.rigidbody;
		Vector3 velocity = body.GetPointVelocity(transform.position);
		float forwardSpeed = Vector3.Dot(velocity, transform.forward);
		if (collision) {
			bool road = OnRoad();
			car.offRoad = !road;
			// Only the car that the player drives tints the smoke.
			if (car.name == "Car") {
				if (road) MaterialSwap.changetowhite = true;
				else MaterialSwap.changetobrown = true;
			}
			// Grip as acceleration of this wheel's quarter of the car, capped by the friction of the
			// surface; past the slip velocity the tyre slides and the lower slip friction holds.
			float sidewaysSpeed = Vector3.Dot(velocity, transform.right);
			float sidewaysLimit = Mathf.Abs(sidewaysSpeed) > car.sidewaysSlipVelocity
				? Mathf.Min(road ? car.sidewaysSlipFrictionRoad : car.sidewaysSlipFrictionDirt, car.sidewaysSlipForce)
				: (road ? car.sidewaysFrictionRoad : car.sidewaysFrictionDirt);
			float sideways = Mathf.Clamp(-sidewaysSpeed * car.sidewaysStiffnessFactor * car.sidewaysDamp / Time.fixedDeltaTime * 0.25f, -sidewaysLimit * 0.3f, sidewaysLimit * 0.3f);
			sidewaysGrip = Mathf.Lerp(sidewaysGrip, sideways, car.frictionSmoothing);
			float forward = 0;
			if (driven) {
				float difference = speed - forwardSpeed;
				// A wheel spinning faster than the ground slides; a braked (slower) wheel keeps the surface's grip.
				float forwardLimit = Mathf.Abs(speed) - Mathf.Abs(forwardSpeed) > car.forwardSlipVelocity
					? Mathf.Min(car.forwardSlipFriction, car.forwardSlipForce)
					: (road ? car.forwardFrictionRoad : car.forwardFrictionDirt);
				forward = Mathf.Clamp(difference * car.forwardStiffnessFactor * 4, -forwardLimit * 0.1f, forwardLimit * 0.1f);
				// The ground pulls the motor toward the speed the car moves at; the braked share of
				// the wheel is held by the brake, not by the motor.
				car.AddForceOnMotor(-(speed - forwardSpeed * (1 - Mathf.Clamp01(car.brakeInput))));
			}
			forwardGrip = Mathf.Lerp(forwardGrip, forward, car.frictionSmoothing);
			body.AddForceAtPosition((transform.right * sidewaysGrip + transform.forward * forwardGrip) * body.mass * 0.25f, hit.point);
		}
		// The wheel mesh is the pivot's first child; it turns with the speed at its rim.
		if (transform.childCount > 0) transform.GetChild(0).Rotate((driven ? speed : forwardSpeed) / radius * Mathf.Rad2Deg * Time.fixedDeltaTime, 0, 0);
	}

	// The splat map spans the active terrain; alpha of a half or more is road. No map is all road.
	private bool OnRoad() {
		Terrain terrain = Terrain.activeTerrain;
		if (!splatMap || !terrain) return true;
		Vector3 local = transform.position - terrain.transform.position;
		Vector3 size = terrain.terrainData.size;
		return splatMap.GetPixel((int)(local.x / size.x * splatMap.width), (int)(local.z / size.z * splatMap.height)).a >= 0.5f;
	}
}
