using UnityEngine;

/// <summary>
/// An animated part of a road piece (a moving link), played when the car enters its piece.
/// </summary>
public class ExtremeTrackLink : MonoBehaviour {

	public void StartAnimation () {
		GetComponent<Animation>().Play();
	}
}
