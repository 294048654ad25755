/*
 * Loads the Title scene once ManagerManager reports that every manager has finished initializing.
 */
using UnityEngine;

public class StartBehaviour : MonoBehaviour {
	void Update () {
        if (ManagerManager.instance.isInitedAllManager)
        {
            Application.LoadLevel("Title");
        }
    }
}
