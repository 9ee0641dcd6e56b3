using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The skid marks of one wheel: a fixed ring of sections, each joined to the section before it in
/// its strip into one quad of a world-space mesh, with the intensity as vertex alpha. With
/// kAutoHide the marks fade out and are dropped; without it they stay until Reset.
/// </summary>
public class SkidMark : MonoBehaviour {

	public const int MAX_SECTION = 256;

	public bool kAutoHide = true;
	/// <summary>Seconds a mark of intensity 1 takes to fade out.</summary>
	public float kFadeTime = 4.0f;
	public Color kColor = new Color(0.1f, 0.1f, 0.1f, 1.0f);

	private struct Section {
		public Vector3 pos, left, right, normal;
		public float alpha;
		public int serial, last, lastSerial;
		public bool used;
	}

	private Section[] mSections = new Section[MAX_SECTION];
	private int mNext = 0;
	private int mSerial = 0;
	private bool mIsDirty = false;
	private bool mDefaultAutoHide = true;
	private Mesh mMesh;

	public void CreateMeshInfo () {
		mDefaultAutoHide = kAutoHide;
		mMesh = new Mesh();
		GetComponent<MeshFilter>().mesh = mMesh;
		Reset();
	}

	/// <summary>
	/// Adds a section and returns its index. lastIndex is the section it continues (the index
	/// this returned last time); -1, or a section gone since, starts a new strip.
	/// </summary>
	public int AddSkidMark (Vector3 pos, Vector3 normal, float intensity, float width, int lastIndex) {
		int index = mNext;
		mNext = (mNext + 1) % MAX_SECTION;
		mSections[index].used = false;

		Section s = new Section();
		s.pos = s.left = s.right = pos;
		s.normal = normal;
		s.alpha = Mathf.Clamp01(intensity);
		s.serial = ++mSerial;
		s.last = -1;
		s.used = true;

		if (lastIndex >= 0 && lastIndex < MAX_SECTION && mSections[lastIndex].used) {
			Section prev = mSections[lastIndex];
			Vector3 dir = pos - prev.pos;
			// Across the strip, half the width to each side; a section at the same spot keeps
			// the previous sides.
			Vector3 side = dir.magnitude > 0.0001f ? Vector3.Cross(dir, normal).normalized * (width * 0.5f) : prev.left - prev.pos;
			s.left = pos + side;
			s.right = pos - side;
			s.last = lastIndex;
			s.lastSerial = prev.serial;
			// The first section of a strip gets its sides from the second.
			if (prev.last < 0) {
				mSections[lastIndex].left = prev.pos + side;
				mSections[lastIndex].right = prev.pos - side;
			}
		}
		mSections[index] = s;
		mIsDirty = true;
		return index;
	}

	public void Reset () {
		for (int i = 0; i < MAX_SECTION; i++) {
			mSections[i] = new Section();
		}
		mNext = 0;
		kAutoHide = mDefaultAutoHide;
		BuildMesh();
	}

	void Update () {
		if (!kAutoHide) {
			return;
		}
		float fade = Time.deltaTime / kFadeTime;
		for (int i = 0; i < MAX_SECTION; i++) {
			if (mSections[i].used) {
				mSections[i].alpha -= fade;
				mSections[i].used = mSections[i].alpha > 0.0f;
				mIsDirty = true;
			}
		}
	}

	void LateUpdate () {
		if (mIsDirty) {
			BuildMesh();
		}
	}

	private void BuildMesh () {
		mIsDirty = false;
		if (mMesh == null) {
			return;
		}

		List<Vector3> vertices = new List<Vector3>();
		List<Vector3> normals = new List<Vector3>();
		List<Color> colors = new List<Color>();
		List<Vector2> uv = new List<Vector2>();
		List<int> triangles = new List<int>();
		for (int i = 0; i < MAX_SECTION; i++) {
			Section s = mSections[i];
			// Joined only while the section it continues is still the one it was joined to.
			if (!s.used || s.last < 0 || !mSections[s.last].used || mSections[s.last].serial != s.lastSerial) {
				continue;
			}
			Section prev = mSections[s.last];
			int v = vertices.Count;
			vertices.AddRange(new Vector3[] { prev.left, prev.right, s.left, s.right });
			normals.AddRange(new Vector3[] { prev.normal, prev.normal, s.normal, s.normal });
			Color prevColor = kColor, color = kColor;
			prevColor.a *= prev.alpha;
			color.a *= s.alpha;
			colors.AddRange(new Color[] { prevColor, prevColor, color, color });
			uv.AddRange(new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) });
			triangles.AddRange(new int[] { v, v + 2, v + 1, v + 2, v + 3, v + 1 });
		}

		mMesh.Clear();
		mMesh.vertices = vertices.ToArray();
		mMesh.normals = normals.ToArray();
		mMesh.colors = colors.ToArray();
		mMesh.uv = uv.ToArray();
		mMesh.triangles = triangles.ToArray();
	}
}
