/*
 * Shows one shared busy indicator while any caller has an open request, calling Pause on a
 * TimePauser built over the ManagerManager object when it appears and Resume when it goes away.
 */
using UnityEngine;
using System.Collections.Generic;

public class IndicatorManager : MonoBehaviour {
	public static IndicatorManager instance = null;

	public GameObject indicator;

	private List<GameObject> requestList = new List<GameObject>();
	TimePauser timePauser;

	private void Start() {
		if(instance != null) {
			Destroy(gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(gameObject);
		indicator.SetActive(false);
	}

	public bool ContainsObj(GameObject obj) {
		return requestList.Contains(obj);
	}

	public void Show(GameObject obj) {

		requestList.Add(obj);
		if(timePauser == null) {
			timePauser = new TimePauser(new GameObject[] {
				GameObject.Find("ManagerManager")
			});
		}
		if(!indicator.activeSelf) {
			indicator.SetActive(true);
			timePauser.Pause();
		}

	}
	public void Hide(GameObject obj) {

		if(requestList.Count <= 0) {
			return;
		}
		foreach(GameObject o in requestList) {
			Debug.Log("list:" + o.name);
		}
		// Removes every entry for obj, so Show(a) twice then Hide(a) once empties the list and
		// hides the indicator.
		requestList.RemoveAll((GameObject res) => {
			return res == obj;
		});
		if(requestList.Count <= 0 && indicator.activeSelf) {
			indicator.SetActive(false);
			timePauser.Resume();
		}


	}

}
