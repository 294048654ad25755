/*
 * Turns left mouse or touch input into button callbacks for 2D colliders under the pointer: a
 * press picks a target, holding reports it every frame, and release reports a click only if the
 * pointer is still over that same object.
 */
using UnityEngine;

public class InputManager2 : MonoBehaviour {
	public static InputManager2 instance = null;

	public GameObject obj;
	public System.Action<GameObject> OnButtonDown;
	public System.Action<GameObject> OnButtonUp;
	public System.Action<GameObject> OnButtonOn;
	public System.Action OnButtonOff;


	private string objectName = "InputManager";

	private void Start() {
		if(instance != null) {
			Destroy(gameObject);
			return;
		}
		instance = this;
		gameObject.name = objectName;
		DontDestroyOnLoad(gameObject);
	}

	void  Update () {
		if(Input.GetMouseButtonDown(0)) {
			obj = null;

			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit2D[] hit = Physics2D.RaycastAll(ray.origin, ray.direction, 10.0f);

			// Keeps the hit with the smallest z; OnButtonDown fires each time a hit replaces the
			// candidate, so hits at z 0 then z -2 fire it twice.
			for(int i = 0 ; i < hit.Length ; ++i) {
				if(hit[i]) {
					if(obj != null) {
						if(obj.transform.position.z <= hit[i].transform.position.z) {
							continue;
						}
					}
					obj = hit[i].collider.gameObject;

					if(obj && OnButtonDown != null) {
						OnButtonDown(obj);
					}
				}
			}
		}

		if(Input.GetMouseButton(0)) {
			if(obj != null) {
				if(OnButtonOn != null) {
					OnButtonOn(obj);
				}
			}
		} else {
			// Fires on every frame the button is up, including the release frame.
			if(OnButtonOff != null) {
				OnButtonOff();
			}
		}

		if(Input.GetMouseButtonUp(0)) {
			if(obj) {
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				RaycastHit2D[] hit = Physics2D.RaycastAll(ray.origin, ray.direction, 10.0f);
				for(int i = 0 ; i < hit.Length ; ++i) {
					if(hit[i]) {
						if(obj == hit[i].collider.gameObject) {
							if(OnButtonUp != null) {
								OnButtonUp(obj);
							}
						}
					}
				}
				obj = null;
			}
		}


	}
}
