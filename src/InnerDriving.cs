using UnityEngine;

namespace InnerDriving {

	public static class TransformExtension {

		/// <summary>
		/// The topmost of the transform and its parents that holds a component named
		/// componentName, or null when none does.
		/// </summary>
		public static Transform TopParentComponent (this Transform t, string componentName) {
			Transform top = null;
			for (Transform current = t; current != null; current = current.parent) {
				if (current.GetComponent(componentName) != null) {
					top = current;
				}
			}
			return top;
		}
	}
}
