// Stand-in of the engine's input, built-in components (renderers, lights, audio, texts, camera,
// terrain) and plain physics (rigidbodies, box colliders, raycasts, triggers). Written from the
// game's calls; the host sets the input state.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
	}

	/// <summary>Keys, buttons, axes, mouse, touches and tilt: state that the host sets.</summary>
	public static class Input
	{
		static readonly HashSet<string> held = new HashSet<string>(), down = new HashSet<string>(), up = new HashSet<string>();
		static readonly List<string> releaseNext = new List<string>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		public static Vector3 mousePosition;
		public static Vector3 acceleration;
		public static Touch[] touches = new Touch[0];

		public static void Hold(string name) { if (held.Add(name)) down.Add(name); }
		public static void Release(string name) { if (held.Remove(name)) up.Add(name); }
		/// <summary>Pressed for one frame, released after it.</summary>
		public static void Tap(string name) { Hold(name); releaseNext.Add(name); }
		public static void SetAxis(string name, float value) { axes[name] = value; }
		internal static void Clear() { held.Clear(); down.Clear(); up.Clear(); releaseNext.Clear(); axes.Clear(); touches = new Touch[0]; acceleration = Vector3.zero; }
		internal static void EndFrame()
		{
			down.Clear();
			up.Clear();
			foreach (string name in releaseNext) Release(name);
			releaseNext.Clear();
		}

		public static bool GetKey(string name) { return held.Contains(name); }
		public static bool GetKeyDown(string name) { return down.Contains(name); }
		public static bool GetButtonDown(string name) { return down.Contains(name); }
		public static bool GetButtonUp(string name) { return up.Contains(name); }
		/// <summary>
		/// Unity reads axes from its input settings, with smoothing; this stub returns the value
		/// set by SetAxis, else 1 while a key of that name is held, else 0, so it never gives a
		/// negative value unless one is set.
		/// </summary>
		public static float GetAxis(string name) { float v; return axes.TryGetValue(name, out v) ? v : held.Contains(name) ? 1 : 0; }
		public static bool GetMouseButtonUp(int button) { return up.Contains("mouse " + button); }
		public static int touchCount { get { return touches.Length; } }
		public static Touch GetTouch(int i) { return touches[i]; }
	}

	public class Material : Object
	{
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		/// <summary>
		/// Unity has no parameterless Material constructor; it needs a shader or a material to
		/// copy.
		/// </summary>
		public Material() { }
		public Material(Material source) { name = source.name; foreach (var p in source.textures) textures[p.Key] = p.Value; foreach (var p in source.colors) colors[p.Key] = p.Value; }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public void SetTexture(string property, Texture texture) { textures[property] = texture; }
		public Texture GetTexture(string property) { Texture t; return textures.TryGetValue(property, out t) ? t : null; }
		public void SetColor(string property, Color color) { colors[property] = color; }
		public Color GetColor(string property) { Color c; return colors.TryGetValue(property, out c) ? c : Color.white; }
		/// <summary>Whether the property has been given a value; there is no shader to declare it.</summary>
		public bool HasProperty(string property) { return colors.ContainsKey(property) || textures.ContainsKey(property); }
		internal override Object CloneObject() { return new Material(this); }
	}

	public class Renderer : Behaviour
	{
		public Material sharedMaterial;
		bool own;
		/// <summary>The renderer's own copy of its material, made on first use, as the engine does.</summary>
		public Material material
		{
			get { if (!own && sharedMaterial) { sharedMaterial = new Material(sharedMaterial); own = true; } return sharedMaterial; }
			set { sharedMaterial = value; own = true; }
		}
		internal override Component CloneComponent() { Renderer r = (Renderer)base.CloneComponent(); r.own = false; return r; }
	}
	public class MeshRenderer : Renderer { }

	/// <summary>
	/// This Light has no settings at all, unlike Unity's, which has colour, intensity, range and
	/// type.
	/// </summary>
	public class Light : Behaviour { }

	public class AudioSource : Behaviour
	{
		public float volume = 1, pitch = 1;
		public bool loop, isPlaying;
		/// <summary>
		/// Unity has no play counter. Play makes no sound here, and isPlaying is a writable field,
		/// not Unity's read-only property.
		/// </summary>
		public int plays;
		public void Play() { isPlaying = true; plays++; }
		public void Stop() { isPlaying = false; }
	}

	public class GUIText : Behaviour { public string text = string.Empty; }
	public class TextMesh : Component { public string text = string.Empty; }

	public class Camera : Behaviour
	{
		public int cullingMask = -1;
		public RenderTexture targetTexture;
		public bool orthographic;
		public float orthographicSize = 5, farClipPlane = 1000, fieldOfView = 60;
		float aspectSet;
		public float aspect { get { return aspectSet > 0 ? aspectSet : (float)Screen.width / Screen.height; } set { aspectSet = value; } }
		public static Camera main { get { return (Camera)Object.FindObjectsOfType(typeof(Camera)).FirstOrDefault(c => ((Camera)c).enabled && ((Camera)c).gameObject.activeInHierarchy && ((Camera)c).tag == "MainCamera"); } }
		public Rect pixelRect { get { return targetTexture ? new Rect(0, 0, targetTexture.width, targetTexture.height) : new Rect(0, 0, Screen.width, Screen.height); } }
		/// <summary>Plainly, draws the main texture of each active renderer on a culling-mask layer over the whole target.</summary>
		public void Render()
		{
			if (!targetTexture) return;
			foreach (Renderer r in Object.FindObjectsOfType(typeof(Renderer)))
			{
				if (!r.enabled || !r.gameObject.activeInHierarchy || (cullingMask & (1 << r.gameObject.layer)) == 0 || !r.sharedMaterial) continue;
				Texture2D tex = r.sharedMaterial.mainTexture as Texture2D;
				if (tex) targetTexture.DrawOver(tex);
			}
		}
	}

	public class TerrainData : Object { public Vector3 size = new Vector3(1000, 600, 1000); }
	/// <summary>A flat terrain at its object's height.</summary>
	public class Terrain : Behaviour
	{
		public static Terrain activeTerrain;
		public TerrainData terrainData = new TerrainData();
		internal float height { get { return transform.position.y; } }
	}

	public struct RaycastHit
	{
		public Vector3 point, normal;
		public float distance;
		public Collider collider;
		public Transform transform { get { return collider ? collider.transform : null; } }
		public Rigidbody rigidbody { get { return collider ? collider.attachedRigidbody : null; } }
	}

	public class Collider : Behaviour
	{
		public bool isTrigger;
		public Rigidbody attachedRigidbody
		{
			get { for (Transform t = transform; t; t = t.parent) { Rigidbody r = t.GetComponent<Rigidbody>(); if (r) return r; } return null; }
		}
		internal virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		internal virtual bool Ray(Vector3 origin, Vector3 dir, out float distance) { distance = 0; return false; }
	}

	internal struct Bounds
	{
		public Vector3 min, max;
		public Bounds(Vector3 center, Vector3 size) { min = center - size * 0.5f; max = center + size * 0.5f; }
		public bool Intersects(Bounds b) { return min.x <= b.max.x && max.x >= b.min.x && min.y <= b.max.y && max.y >= b.min.y && min.z <= b.max.z && max.z >= b.min.z; }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center, size = Vector3.one;
		internal override Bounds bounds
		{
			get
			{
				Bounds b = new Bounds(transform.TransformPoint(center), Vector3.zero);
				for (int i = 0; i < 8; i++)
				{
					Vector3 corner = transform.TransformPoint(center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1)));
					b.min = Vector3.Min(b.min, corner);
					b.max = Vector3.Max(b.max, corner);
				}
				return b;
			}
		}
		/// <summary>Ray against the oriented box; a ray starting inside the box does not hit it.</summary>
		internal override bool Ray(Vector3 origin, Vector3 dir, out float distance)
		{
			Vector3 o = transform.InverseTransformPoint(origin) - center, d = transform.worldToLocalMatrix.MultiplyVector(dir);
			float near = float.MinValue, far = float.MaxValue;
			distance = 0;
			for (int i = 0; i < 3; i++)
			{
				float half = size[i] * 0.5f;
				if (Mathf.Abs(d[i]) < 1e-6f) { if (o[i] < -half || o[i] > half) return false; continue; }
				float t1 = (-half - o[i]) / d[i], t2 = (half - o[i]) / d[i];
				near = Mathf.Max(near, Mathf.Min(t1, t2));
				far = Mathf.Min(far, Mathf.Max(t1, t2));
			}
			if (near > far || near < 0) return false;
			distance = (transform.TransformPoint(o + center + d * near) - origin).magnitude;
			return true;
		}
	}

	public class Rigidbody : Component
	{
		public float mass = 1, drag, angularDrag = 0.05f;
		public Vector3 velocity, angularVelocity, centerOfMass;
		public bool useGravity = true, isKinematic;
		Vector3 force, torque;
		public Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }
		/// <summary>
		/// Impulse and VelocityChange are added as plain forces here, applied over the next step;
		/// Unity applies them at once as a change of momentum or velocity.
		/// </summary>
		public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force) { force += mode == ForceMode.Acceleration ? f * mass : f; }
		public void AddForceAtPosition(Vector3 f, Vector3 position)
		{
			force += f;
			torque += Vector3.Cross(position - worldCenterOfMass, f);
		}
		public Vector3 GetPointVelocity(Vector3 point) { return velocity + Vector3.Cross(angularVelocity, point - worldCenterOfMass); }

		/// <summary>Plain integration with gravity; the body rests on the terrain, kept upright while it touches it.</summary>
		internal void Step(float dt)
		{
			if (isKinematic) { force = torque = Vector3.zero; return; }
			velocity += (force / mass + (useGravity ? Physics.gravity : Vector3.zero)) * dt;
			velocity *= Mathf.Clamp01(1 - drag * dt);
			// Torque is divided by mass here; Unity uses the body's inertia tensor instead.
			angularVelocity += torque / mass * dt;
			angularVelocity *= Mathf.Clamp01(1 - angularDrag * dt);
			force = torque = Vector3.zero;
			transform.position += velocity * dt;
			if (angularVelocity.sqrMagnitude > 0) transform.rotation = Quaternion.AngleAxis(angularVelocity.magnitude * dt * Mathf.Rad2Deg, angularVelocity) * transform.rotation;
			Terrain ground = Terrain.activeTerrain;
			Collider[] own = go.GetComponentsInChildren(typeof(Collider)).Cast<Collider>().Where(c => !c.isTrigger).ToArray();
			if (!ground || !ground.gameObject.activeInHierarchy || own.Length == 0) return;
			float bottom = own.Min(c => c.bounds.min.y);
			if (bottom > ground.height + 0.01f) return;
			transform.position += Vector3.up * (ground.height - bottom);
			if (velocity.y < 0) velocity.y = 0;
			angularVelocity = new Vector3(0, angularVelocity.y, 0);
			transform.rotation = Quaternion.Euler(0, transform.eulerAngles.y, 0);
		}
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);
		static readonly HashSet<Tuple<Collider, Collider>> touching = new HashSet<Tuple<Collider, Collider>>();

		public static bool Raycast(Vector3 origin, Vector3 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit hit;
			return Raycast(origin, direction, out hit, distance, layerMask);
		}
		/// <summary>Against the active colliders on the mask's layers and the terrain's height.</summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			hit = new RaycastHit { distance = float.PositiveInfinity };
			Vector3 dir = direction.normalized;
			foreach (Collider c in Object.FindObjectsOfType(typeof(Collider)))
			{
				float d;
				// A collider hit gets a normal that points back along the ray, not the surface
				// normal Unity reports.
				if (c.enabled && !c.isTrigger && c.gameObject.activeInHierarchy && (layerMask & (1 << c.gameObject.layer)) != 0 && c.Ray(origin, dir, out d) && d <= distance && d < hit.distance)
					hit = new RaycastHit { distance = d, point = origin + dir * d, normal = -dir, collider = c };
			}
			Terrain ground = Terrain.activeTerrain;
			if (ground && ground.gameObject.activeInHierarchy && (layerMask & (1 << ground.gameObject.layer)) != 0 && Mathf.Abs(dir.y) > 1e-6f)
			{
				float d = (ground.height - origin.y) / dir.y;
				if (d >= 0 && d <= distance && d < hit.distance) hit = new RaycastHit { distance = d, point = origin + dir * d, normal = Vector3.up };
			}
			return hit.distance <= distance;
		}

		/// <summary>Moves the rigidbodies, then tells triggers about colliders of moving bodies that enter or leave them.</summary>
		internal static void Step(float dt)
		{
			foreach (Rigidbody r in Object.FindObjectsOfType(typeof(Rigidbody))) if (r.gameObject.activeInHierarchy) r.Step(dt);
			Collider[] all = Object.FindObjectsOfType(typeof(Collider)).Cast<Collider>().Where(c => c.enabled && c.gameObject.activeInHierarchy).ToArray();
			HashSet<Tuple<Collider, Collider>> now = new HashSet<Tuple<Collider, Collider>>();
			// Overlap is tested with world-aligned boxes around each collider, so a turned box
			// reaches further than in Unity. The non-trigger side must have a rigidbody, whereas
			// Unity needs one on either side. No OnTriggerStay is ever sent.
			foreach (Collider trigger in all.Where(c => c.isTrigger))
				foreach (Collider other in all.Where(c => !c.isTrigger && c.attachedRigidbody && c.transform.root != trigger.transform.root))
					if (trigger.bounds.Intersects(other.bounds)) now.Add(Tuple.Create(trigger, other));
			foreach (var pair in now.Where(p => !touching.Contains(p)).ToList()) { pair.Item1.SendMessage("OnTriggerEnter", pair.Item2); pair.Item2.SendMessage("OnTriggerEnter", pair.Item1); }
			foreach (var pair in touching.Where(p => !now.Contains(p) && p.Item1 && p.Item2).ToList()) { pair.Item1.SendMessage("OnTriggerExit", pair.Item2); pair.Item2.SendMessage("OnTriggerExit", pair.Item1); }
			touching.Clear();
			touching.UnionWith(now);
		}
	}
}
