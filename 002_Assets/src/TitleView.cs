/*
 * Hides the title tap image on start and shows it when TitleController calls Init after the model
 * is ready.
 */
using UnityEngine;
using UnityEngine.UI;

public class TitleView : MonoBehaviour {
	TitleController titleController;
	TitleModel titleModel;

	public UnityEngine.UI.Image uiImage_Tap;

	void Start () {
		titleController = GetComponent<TitleController> ();
		titleModel = GetComponent<TitleModel> ();

		uiImage_Tap.enabled = false;
	}

	public void Init() 
	{
		uiImage_Tap.enabled = true;
	}
}
