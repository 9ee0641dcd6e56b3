using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One road piece of a TrackList. Its colliders sit on child objects, so a wheel ray's hit
/// transform finds the piece through TopParentComponent("Track").
/// </summary>
public class Track : MonoBehaviour {

	/// <summary>Objects hidden while the car is on this piece (shown again when it leaves).</summary>
	public List<GameObject> kHideList = new List<GameObject>();
	/// <summary>Progress the piece adds to kCurrentTrackSize once the car leaves it.</summary>
	public float kTrackSize = 1.0f;
	/// <summary>Optional animated link started when the car enters the piece.</summary>
	public ExtremeTrackLink kExtremeTrackLink = null;
}
