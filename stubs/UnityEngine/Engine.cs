// Stand-in for the Unity engine: physics queries, components, assets, settings and services that the
// scripts call. No renderer and no physics solver: components keep what they are set to.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public class Collider : Component { }

	// An axis-aligned box around the object's position.
	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			float nearest = maxDistance;
			foreach (GameObject go in Host.sObjects)
			{
				if (go.mDestroyed || ((1 << go.layer) & layerMask) == 0 || !go.activeInHierarchy) continue;
				foreach (Component component in go.mComponents)
				{
					BoxCollider box = component as BoxCollider;
					if (box == null) continue;
					// The box is neither rotated nor scaled with its transform in this stub,
					// unlike Unity, where colliders follow both.
					Vector3 center = go.transform.position + box.center;
					float distance;
					Vector3 normal;
					if (HitBox(ray, center - box.size * 0.5f, center + box.size * 0.5f, out distance, out normal) && distance <= nearest)
					{
						nearest = distance;
						hitInfo = new RaycastHit { point = ray.origin + ray.direction * distance, normal = normal, distance = distance, transform = go.transform };
						found = true;
					}
				}
			}
			return found;
		}

		// Slab test; a ray that starts inside the box does not hit it, as in Unity.
		private static bool HitBox(Ray ray, Vector3 min, Vector3 max, out float distance, out Vector3 normal)
		{
			float enter = 0.0f, exit = float.PositiveInfinity;
			int axisIn = -1;
			float sign = 0.0f;
			distance = 0.0f;
			normal = Vector3.zero;
			for (int axis = 0; axis < 3; axis++)
			{
				float origin = Get(ray.origin, axis), direction = Get(ray.direction, axis), low = Get(min, axis), high = Get(max, axis);
				if (Math.Abs(direction) < 1e-8f)
				{
					if (origin < low || origin > high) return false;
					continue;
				}
				float near = ((direction > 0 ? low : high) - origin) / direction;
				float far = ((direction > 0 ? high : low) - origin) / direction;
				if (near > enter) { enter = near; axisIn = axis; sign = direction > 0 ? -1.0f : 1.0f; }
				if (far < exit) exit = far;
				if (enter > exit) return false;
			}
			if (axisIn < 0) return false;
			distance = enter;
			normal = axisIn == 0 ? new Vector3(sign, 0, 0) : axisIn == 1 ? new Vector3(0, sign, 0) : new Vector3(0, 0, sign);
			return true;
		}

		private static float Get(Vector3 v, int axis) { return axis == 0 ? v.x : axis == 1 ? v.y : v.z; }
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public bool freezeRotation;
		public bool useGravity = true;
		public bool isKinematic;
	}

	public class Camera : Behaviour { }

	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float pitch = 1.0f;
		public bool isPlaying { get; private set; }
		/// <summary>
		/// With no clip length, isPlaying stays true until Stop in this stub, while in Unity it
		/// turns false when the clip ends.
		/// </summary>
		public void Play() { isPlaying = clip != null; }
		public void Stop() { isPlaying = false; }
	}

	public class ParticleSystem : Component
	{
		public bool playOnAwake = true;
		public float duration = 1.0f;
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	public class ParticleEmitter : Component
	{
		public bool emit;
	}

	public class Animation : Behaviour
	{
		public bool isPlaying { get; private set; }
		/// <summary>
		/// Always succeeds and never stops in this stub, while Unity returns false when there is no
		/// default clip and stops at the clip's end.
		/// </summary>
		public bool Play() { isPlaying = true; return true; }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector3[] normals = new Vector3[0];
		public Color[] colors = new Color[0];
		public Vector2[] uv = new Vector2[0];
		public int[] triangles = new int[0];
		public void Clear() { vertices = normals = new Vector3[0]; colors = new Color[0]; uv = new Vector2[0]; triangles = new int[0]; }
	}

	public class MeshFilter : Component
	{
		public Mesh mesh;
	}

	public class Material : Object
	{
		public Material(string name) { this.name = name; }
	}

	public class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; }
		public string text { get; private set; }
	}

	public class Texture2D : Object
	{
		public int width { get; private set; }
		public int height { get; private set; }
		private Rect mRead;
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		/// <summary>
		/// No pixels are read in this stub, only the area is kept for Apply's log, while Unity
		/// copies the screen pixels into the texture.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY) { mRead = source; }
		public void Apply() { Debug.Log("Texture2D " + width + "x" + height + " holds the screen area " + mRead.width + "x" + mRead.height); }
	}

	public static class RenderSettings
	{
		public static Color ambientLight;
		public static Material skybox;
	}

	public static class Random
	{
		private static readonly System.Random sRandom = new System.Random();
		public static float value { get { return (float)sRandom.NextDouble(); } }
		public static float Range(float min, float max) { return min + (max - min) * value; }
		// Max is excluded; a min above max gives a value between them.
		public static int Range(int min, int max) { return min == max ? min : min + (int)Math.Floor((max - min) * sRandom.NextDouble()); }
	}

	public static class Screen
	{
		public static int width = 1280;
		public static int height = 720;
	}

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application
	{
		/// <summary>
		/// A settable field in this stub, so a test can take the network away, while in Unity it is
		/// a read-only property of the device.
		/// </summary>
		public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
	}

	// Kept in memory, and in the file that the host opens, so the next launch resumes.
	public static class PlayerPrefs
	{
		private static readonly Dictionary<string, object> sValues = new Dictionary<string, object>();
		private static string sPath;

		public static void Open(string path)
		{
			sPath = path;
			sValues.Clear();
			if (!File.Exists(path)) return;
			foreach (string line in File.ReadAllLines(path))
			{
				string[] parts = line.Split('\t');
				if (parts.Length != 3) continue;
				if (parts[0] == "i") sValues[parts[1]] = int.Parse(parts[2], CultureInfo.InvariantCulture);
				else sValues[parts[1]] = float.Parse(parts[2], CultureInfo.InvariantCulture);
			}
		}

		public static void Save()
		{
			if (sPath == null) return;
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, object> pair in sValues)
				lines.Add((pair.Value is int ? "i\t" : "f\t") + pair.Key + "\t" + Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
			File.WriteAllLines(sPath, lines);
		}

		public static bool HasKey(string key) { return sValues.ContainsKey(key); }
		public static void DeleteAll() { sValues.Clear(); }
		public static int GetInt(string key, int defaultValue = 0) { object value; return sValues.TryGetValue(key, out value) && value is int ? (int)value : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0.0f) { object value; return sValues.TryGetValue(key, out value) && value is float ? (float)value : defaultValue; }
		public static void SetInt(string key, int value) { sValues[key] = value; }
		public static void SetFloat(string key, float value) { sValues[key] = value; }
	}

	public static class Resources
	{
		// A text file under Resources/ beside the program (any extension), else what the host's resolver builds.
		public static Object Load(string path)
		{
			string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? string.Empty);
			if (Directory.Exists(folder))
				foreach (string file in Directory.GetFiles(folder, Path.GetFileName(path) + ".*"))
					return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
			return Host.Resolver == null ? null : Host.Resolver(path);
		}

		/// <summary>
		/// Does nothing in this stub, while Unity frees assets that nothing references.
		/// </summary>
		public static void UnloadUnusedAssets() { }
	}
}

namespace UnityEngine.Cloud.Analytics
{
	public static class UnityAnalytics
	{
		public static void StartSDK(string projectId) { Debug.Log("UnityAnalytics: started for " + projectId); }
	}
}
