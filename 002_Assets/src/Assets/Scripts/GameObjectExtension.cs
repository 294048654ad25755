/*
 * Finds the first GameObject with an exact name among an object and its descendants, or returns
 * null. The Transform overload forwards to the GameObject one.
 */
using UnityEngine;

public static class GameObjectExtension {
	// 自分と子要素を再帰的に探索して、名前が一致する最初のGameObjectを返す
	public static GameObject FindDeep(this GameObject self, string name, bool includeInactive = false) {
		foreach (Transform t in self.GetComponentsInChildren<Transform>(includeInactive)) {
			if (t.name == name) {
				return t.gameObject;
			}
		}
		return null;
	}

	public static GameObject FindDeep(this Transform self, string name, bool includeInactive = false) {
		return self.gameObject.FindDeep(name, includeInactive);
	}
}
