using UnityEngine;
using UnityEngine.UI;
using VelriNex;

public class ItemBoost : MonoBehaviour {

	UnityEngine.UI.Button uiBt_Boost;


	// Use this for initialization
	void Start () {
		this.uiBt_Boost = this.GetComponent<UnityEngine.UI.Button>();
	
	}
	
	// Update is called once per frame
	void Update () {
		if (App.prodBoostSpeed > 1)
		{
			this.uiBt_Boost.interactable = false;
		}
		else
		{
			this.uiBt_Boost.interactable = true;
		}
	}
}
