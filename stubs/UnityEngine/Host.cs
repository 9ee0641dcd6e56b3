// Stand-in for the Unity engine: the player loop (frames, messages, Invoke, coroutines, deferred Destroy,
// Instantiate). Host is the stand-in-only entry that the example and the tests drive.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Time
	{
		public static float timeScale = 1.0f;
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static float unscaledTime { get; internal set; }
		/// <summary>
		/// Fixed at 0.01 s and read-only in this stub, while Unity's default is 0.02 s and scripts
		/// can set it.
		/// </summary>
		public static float fixedDeltaTime { get { return Host.FIXED_STEP; } }
		public static int frameCount { get; internal set; }
	}

	public enum KeyCode { None, Escape, Space, Return }

	public static class Input
	{
		public static bool GetKeyUp(KeyCode key) { return Host.sKeys.Contains(key); }
	}

	public static class Host
	{
		public const float FRAME = 1.0f / 60.0f;
		public const float FIXED_STEP = 0.01f;

		// Builds what Resources.Load finds no file for: prefabs, materials.
		public static Func<string, Object> Resolver;
		// Exceptions thrown by scripts: logged and counted, and the frame goes on, as in Unity.
		public static int Errors;

		internal static readonly List<GameObject> sObjects = new List<GameObject>();
		internal static HashSet<KeyCode> sKeys = new HashSet<KeyCode>();
		private static HashSet<KeyCode> sNextKeys = new HashSet<KeyCode>();
		private static readonly List<GameObject> sPending = new List<GameObject>();
		private static readonly List<MonoBehaviour> sBehaviours = new List<MonoBehaviour>();
		private static readonly List<Object> sDestroyQueue = new List<Object>();
		private static List<Action> sLater = new List<Action>();
		private static readonly List<Invocation> sInvokes = new List<Invocation>();
		private static readonly List<Routine> sRoutines = new List<Routine>();
		private static readonly Dictionary<string, MethodInfo> sMethods = new Dictionary<string, MethodInfo>();
		private static float sFixedTime;

		private class Invocation { public MonoBehaviour kOwner; public string kMethod; public float kTime; }
		private class Routine { public MonoBehaviour kOwner; public IEnumerator kBody; public int kFrame; public float kUntil; public bool kEndOfFrame; }

		public static void Later(Action action) { sLater.Add(action); }
		public static void PressKey(KeyCode key) { sNextKeys.Add(key); }

		public static void Run(float seconds)
		{
			for (int frames = (int)Math.Round(seconds / FRAME); frames > 0; frames--) Frame();
		}

		public static void Frame()
		{
			List<Action> later = sLater;
			sLater = new List<Action>();
			foreach (Action action in later) Guard(action);
			sKeys = sNextKeys;
			sNextKeys = new HashSet<KeyCode>();
			Flush();

			Time.unscaledDeltaTime = FRAME;
			Time.unscaledTime += FRAME;
			float delta = FRAME * Time.timeScale;
			Time.time += delta;
			// FixedUpdate every FIXED_STEP of scaled time.
			sFixedTime += delta;
			Time.deltaTime = FIXED_STEP;
			// Time.time already holds the new frame's time in each FixedUpdate step here, while
			// Unity gives each fixed step its own time.
			while (sFixedTime >= FIXED_STEP - 1e-6f)
			{
				sFixedTime -= FIXED_STEP;
				Each("FixedUpdate");
			}
			Time.deltaTime = delta;
			Each("Update");
			RunInvokes();
			RunRoutines(false);
			Each("LateUpdate");
			RunRoutines(true);
			while (sDestroyQueue.Count > 0)
			{
				Object obj = sDestroyQueue[0];
				sDestroyQueue.RemoveAt(0);
				DestroyNow(obj);
			}
			sKeys.Clear();
			Time.frameCount++;
		}

		// Destroys the whole scene at once (OnDisable, OnDestroy), as when the program quits, and starts time anew.
		public static void Reset()
		{
			foreach (GameObject go in sObjects.ToArray())
				if (go.transform.parent == null) DestroyNow(go);
			sObjects.Clear(); sPending.Clear(); sBehaviours.Clear(); sDestroyQueue.Clear();
			sLater.Clear(); sInvokes.Clear(); sRoutines.Clear(); sKeys.Clear(); sNextKeys.Clear();
			Time.timeScale = 1.0f;
			Time.time = Time.unscaledTime = Time.deltaTime = 0.0f;
			Time.frameCount = 0;
			sFixedTime = 0.0f;
			Errors = 0;
		}

		// Takes a just-built object out of the scene: a prefab asset that Instantiate copies.
		public static GameObject Asset(GameObject go)
		{
			foreach (GameObject member in Tree(go))
			{
				member.mAsset = true;
				sObjects.Remove(member);
				sPending.Remove(member);
				foreach (Component component in member.mComponents)
					if (component is MonoBehaviour behaviour) sBehaviours.Remove(behaviour);
			}
			return go;
		}

		internal static void Register(GameObject go)
		{
			sObjects.Add(go);
			sPending.Add(go);
		}

		internal static void Attach(GameObject go, Component component)
		{
			component.mGameObject = go;
			go.mComponents.Add(component);
			if (go.mAsset || !(component is MonoBehaviour behaviour)) return;
			sBehaviours.Add(behaviour);
			if (go.mLoaded && go.activeInHierarchy) Enable(behaviour);
		}

		// Awake and OnEnable for objects built since the last frame, once all their components exist.
		private static void Flush()
		{
			// Unity runs Awake and OnEnable inside AddComponent, but here a new object's scripts
			// wait for the next Frame, so code right after AddComponent sees them not yet awake.
			List<GameObject> pending = new List<GameObject>(sPending);
			sPending.Clear();
			foreach (GameObject go in pending) go.mLoaded = true;
			foreach (GameObject go in pending)
				if (!go.mDestroyed && go.activeInHierarchy) EnableOwn(go);
		}

		internal static void ActiveChanged(GameObject go, bool active)
		{
			foreach (GameObject member in Tree(go))
			{
				if (!member.mLoaded || member.mAsset) continue;
				if (active && member.activeInHierarchy) EnableOwn(member);
				if (!active)
					foreach (Component component in member.mComponents.ToArray())
						if (component is MonoBehaviour behaviour && behaviour.mEnabled) { behaviour.mEnabled = false; Send(behaviour, "OnDisable"); }
			}
		}

		private static void EnableOwn(GameObject go)
		{
			foreach (Component component in go.mComponents.ToArray())
				if (component is MonoBehaviour behaviour) Enable(behaviour);
		}

		private static void Enable(MonoBehaviour behaviour)
		{
			if (!behaviour.mAwoken) { behaviour.mAwoken = true; Send(behaviour, "Awake"); }
			if (!behaviour.mEnabled && !behaviour.mDestroyed) { behaviour.mEnabled = true; Send(behaviour, "OnEnable"); }
		}

		// Start for every behaviour that has not had it yet, then the message for all.
		private static void Each(string message)
		{
			MonoBehaviour[] behaviours = sBehaviours.ToArray();
			foreach (MonoBehaviour behaviour in behaviours)
				if (!behaviour.mStarted && Live(behaviour)) { behaviour.mStarted = true; Send(behaviour, "Start"); }
			foreach (MonoBehaviour behaviour in behaviours)
				if (behaviour.mStarted && Live(behaviour)) Send(behaviour, message);
		}

		private static bool Live(MonoBehaviour behaviour)
		{
			return !behaviour.mDestroyed && behaviour.mEnabled && behaviour.gameObject.activeInHierarchy;
		}

		private static MethodInfo FindMethod(Type type, string name)
		{
			string key = type.FullName + ":" + name;
			MethodInfo found;
			if (sMethods.TryGetValue(key, out found)) return found;
			for (Type current = type; found == null && current != null && current != typeof(MonoBehaviour); current = current.BaseType)
				found = current.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			sMethods[key] = found;
			return found;
		}

		private static void Send(MonoBehaviour behaviour, string message)
		{
			MethodInfo method = FindMethod(behaviour.GetType(), message);
			if (method == null) return;
			Guard(() =>
			{
				object result = method.Invoke(behaviour, null);
				if (result is IEnumerator routine) StartRoutine(behaviour, routine);
			});
		}

		private static void Guard(Action action)
		{
			try { action(); }
			catch (Exception e)
			{
				Errors++;
				Console.Error.WriteLine("Exception: " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e));
			}
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float delay)
		{
			sInvokes.Add(new Invocation { kOwner = owner, kMethod = method, kTime = Time.time + delay });
		}

		internal static void CancelInvokes(MonoBehaviour owner) { sInvokes.RemoveAll(i => i.kOwner == owner); }

		private static void RunInvokes()
		{
			foreach (Invocation invocation in sInvokes.ToArray())
			{
				if (invocation.kOwner == null) { sInvokes.Remove(invocation); continue; }
				if (Time.time + 1e-5f < invocation.kTime || !sInvokes.Remove(invocation)) continue;
				Send(invocation.kOwner, invocation.kMethod);
			}
		}

		internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator body)
		{
			Step(new Routine { kOwner = owner, kBody = body });
			return new Coroutine();
		}

		// Runs a coroutine to its next yield and notes what it waits for.
		private static void Step(Routine routine)
		{
			bool more = false;
			Guard(() => more = routine.kBody.MoveNext());
			sRoutines.Remove(routine);
			if (!more) return;
			object wait = routine.kBody.Current;
			routine.kFrame = Time.frameCount;
			routine.kEndOfFrame = wait is WaitForEndOfFrame;
			// Any other yielded value, such as a Coroutine, only waits one frame here, while Unity
			// waits for that coroutine to finish.
			routine.kUntil = wait is WaitForSeconds seconds ? Time.time + seconds.mSeconds : float.NegativeInfinity;
			sRoutines.Add(routine);
		}

		private static void RunRoutines(bool endOfFrame)
		{
			foreach (Routine routine in sRoutines.ToArray())
			{
				if (routine.kOwner == null || !routine.kOwner.gameObject.activeInHierarchy) { sRoutines.Remove(routine); continue; }
				if (routine.kEndOfFrame != endOfFrame) continue;
				if (!endOfFrame && (routine.kFrame == Time.frameCount || Time.time + 1e-5f < routine.kUntil)) continue;
				Step(routine);
			}
		}

		internal static void Destroy(Object obj)
		{
			if (!ReferenceEquals(obj, null) && !sDestroyQueue.Contains(obj)) sDestroyQueue.Add(obj);
		}

		private static void DestroyNow(Object obj)
		{
			if (obj.mDestroyed) return;
			GameObject go = obj as GameObject;
			if (go == null)
			{
				Component component = obj as Component;
				if (component != null)
				{
					GoodBye(component);
					component.mGameObject.mComponents.Remove(component);
				}
				obj.mDestroyed = true;
				return;
			}
			List<GameObject> tree = Tree(go);
			foreach (GameObject member in tree)
				foreach (Component component in member.mComponents.ToArray())
					if (component is MonoBehaviour behaviour && behaviour.mEnabled) { behaviour.mEnabled = false; Send(behaviour, "OnDisable"); }
			foreach (GameObject member in tree)
			{
				foreach (Component component in member.mComponents.ToArray()) GoodBye(component);
				member.mDestroyed = true;
				sObjects.Remove(member);
				sPending.Remove(member);
			}
			if (go.transform.parent != null) go.transform.parent.mChildren.Remove(go.transform);
		}

		private static void GoodBye(Component component)
		{
			MonoBehaviour behaviour = component as MonoBehaviour;
			if (behaviour != null)
			{
				if (behaviour.mEnabled) { behaviour.mEnabled = false; Send(behaviour, "OnDisable"); }
				if (behaviour.mAwoken) Send(behaviour, "OnDestroy");
				sBehaviours.Remove(behaviour);
			}
			component.mDestroyed = true;
		}

		private static List<GameObject> Tree(GameObject go)
		{
			List<GameObject> tree = new List<GameObject> { go };
			for (int index = 0; index < tree.Count; index++)
				foreach (Transform child in tree[index].transform.mChildren) tree.Add(child.gameObject);
			return tree;
		}

		// Copies a prefab (or scene object) with its children and components; references inside the copied
		// tree point at the copies. The copy is awake at once, as in Unity.
		internal static Object Instantiate(Object original)
		{
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null) return original;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = CopyTree(source, null, map);
			copy.name = source.name + "(Clone)";
			// Only fields declared in script types are remapped, so fields of engine classes keep
			// pointing at the original tree, unlike Unity, which remaps those too.
			foreach (Object obj in map.Values)
				if (obj is Component component && !(component is Transform) && component.GetType().Assembly != typeof(Object).Assembly)
					Remap(component, map);
			List<GameObject> tree = Tree(copy);
			foreach (GameObject member in tree) { sPending.Remove(member); member.mLoaded = true; }
			foreach (GameObject member in tree)
				if (member.activeInHierarchy) EnableOwn(member);
			return map[original];
		}

		private static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name);
			copy.layer = source.layer;
			copy.mActive = source.mActive;
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.transform.parent = parent;
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localRotation = source.transform.localRotation;
			foreach (Component component in source.mComponents)
			{
				if (component is Transform) continue;
				// Every field is copied, private ones too, while Unity copies only serialized
				// fields, so there a private unserialized field keeps its initializer value in the
				// copy.
				Component clone = (Component)component.ShallowCopy();
				if (clone is MonoBehaviour behaviour) behaviour.mAwoken = behaviour.mEnabled = behaviour.mStarted = false;
				map[component] = clone;
				clone.mGameObject = null;
				copy.mComponents.Add(clone);
				clone.mGameObject = copy;
				if (clone is MonoBehaviour added) sBehaviours.Add(added);
			}
			foreach (Transform child in source.transform.mChildren) CopyTree(child.gameObject, copy.transform, map);
			return copy;
		}

		private static void Remap(Component component, Dictionary<Object, Object> map)
		{
			for (Type type = component.GetType(); type.Assembly != typeof(Object).Assembly; type = type.BaseType)
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object value = field.GetValue(component);
					if (value is Object reference && map.TryGetValue(reference, out Object mapped)) field.SetValue(component, mapped);
					else if (value is Array array)
					{
						Array copy = (Array)array.Clone();
						for (int index = 0; index < copy.Length; index++)
							if (copy.GetValue(index) is Object item && map.TryGetValue(item, out Object mappedItem)) copy.SetValue(mappedItem, index);
						field.SetValue(component, copy);
					}
					else if (value is IList list && value.GetType().IsGenericType)
					{
						IList copy = (IList)Activator.CreateInstance(value.GetType());
						foreach (object item in list) copy.Add(item is Object unityItem && map.TryGetValue(unityItem, out Object mappedItem) ? mappedItem : item);
						field.SetValue(component, copy);
					}
				}
		}
	}
}
