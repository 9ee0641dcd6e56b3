/*
 * Released objects are deactivated and kept in kPool under the name they were released with. Each
 * name's list is created on its first release.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Keeps released effect objects, inactive, in one list per name.
/// </summary>
public class ObjectPoolManager : MonoBehaviour {

	public static ObjectPoolManager instance = null;

	public Dictionary<string, List<GameObject>> kPool = new Dictionary<string, List<GameObject>>();

	void Awake () {
		instance = this;
	}

	public void Release (string name, GameObject gameObject) {
		gameObject.SetActive(false);

		List<GameObject> list;
		if (!kPool.TryGetValue(name, out list)) {
			list = new List<GameObject>();
			kPool[name] = list;
		}
		// An object released twice under one name is listed only once.
		if (!list.Contains(gameObject)) {
			list.Add(gameObject);
		}
	}
}
