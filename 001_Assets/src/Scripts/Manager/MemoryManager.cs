/*
 * Persistent singleton that, when DidReceiveMemoryWarning is called, logs the message, forces a
 * garbage collection and unloads unused assets.
 */
using UnityEngine;

public class MemoryManager : MonoBehaviour {
    public static MemoryManager instance = null;

	public void Start() {
		if(instance != null) {
			Destroy(gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(gameObject);
		gameObject.name = "MemoryManager";
	}
	public void DidReceiveMemoryWarning(string message) {

		Debug.Log(string.Empty + message);
		// 현재 사용하지 않는 메모리를 정리한다.
		System.GC.Collect();
		Resources.UnloadUnusedAssets();
	}
}
