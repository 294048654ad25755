/*
 * Disables each enabled MonoBehaviour outside the ignored GameObjects and their descendants, and
 * records it. Resume then re-enables only those, so scripts that were already disabled stay off. A
 * second Pause before Resume returns at once, so the list is never filled twice.
 */
using UnityEngine;
using System.Collections.Generic;

// シーンの動いているMonoBehaviourを止め、止めたものだけを再開する
public class TimePauser {
	private GameObject[] ignore;
	private List<MonoBehaviour> pausing = new List<MonoBehaviour>();
	private bool isPause;

	public TimePauser() : this(new GameObject[0]) {
	}

	public TimePauser(GameObject[] ignore) {
		this.ignore = ignore;
	}

	public void Pause() {
		if(isPause) {
			return;
		}
		isPause = true;
		foreach(MonoBehaviour mb in Object.FindObjectsOfType<MonoBehaviour>()) {
			if(mb.enabled && !IsIgnored(mb.transform)) {
				mb.enabled = false;
				pausing.Add(mb);
			}
		}
	}

	public void Resume() {
		foreach(MonoBehaviour mb in pausing) {
			// A component destroyed while paused compares equal to null in Unity and is skipped.
			if(mb != null) {
				mb.enabled = true;
			}
		}
		pausing.Clear();
		isPause = false;
	}

	// 除外するGameObjectとその子要素か
	private bool IsIgnored(Transform t) {
		for(; t != null; t = t.parent) {
			if(System.Array.IndexOf(ignore, t.gameObject) >= 0) {
				return true;
			}
		}
		return false;
	}
}
