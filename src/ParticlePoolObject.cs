/*
 * Restarts the attached particle system on Play and returns this object to ObjectPoolManager by
 * name after one duration.
 */
using UnityEngine;

public class ParticlePoolObject : MonoBehaviour {
	void Awake(){
		particleSystem.playOnAwake = false;
		particleSystem.Stop();
	}
	void Start () {
		
	}

	void Release(){
		ObjectPoolManager.instance.Release(name, this.gameObject);
	}

	public void Play(){
		particleSystem.Stop();
		particleSystem.Play();
		Invoke("Release", particleSystem.duration);
	}
}
