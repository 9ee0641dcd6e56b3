// Stand-in for the Android native plug-in's singleton base: the component is made on first use, and again once destroyed.
using UnityEngine;

public abstract class SA_Singleton<T> : MonoBehaviour where T : MonoBehaviour, new()
{
	private static T sInstance;

	public static T Instance
	{
		get
		{
			if (sInstance == null) sInstance = new GameObject(typeof(T).Name).AddComponent<T>();
			return sInstance;
		}
	}
	public static T instance { get { return Instance; } }
	// True once the kept component has been destroyed (and not made again).
	public static bool IsDestroyed { get { return !ReferenceEquals(sInstance, null) && sInstance == null; } }
}
