/*
 * Shows the review popup text from the language table at start and, on an "OnReview" message,
 * starts the review manager's delayed review coroutine.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using VelriNex;

public class ReviewView: MonoBehaviour, IRecieverMessage
{
	public Text uiText;

	public void OnRecieve(string callFuncName , GameObject sender, string param)
	{
		Debug.Log("OnRecieve :" + callFuncName);

		if(callFuncName=="OnReview")
		{
			StartCoroutine(ReviewManager.instance.LateReview());

		}
	}

	public void Start(){
		this.uiText.text = App.GetLang("review_popup_detail");
	}
}
