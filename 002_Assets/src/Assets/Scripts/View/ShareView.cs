/*
 * Sets the share popup text on Start. For "OnTwitter" or "OnFacebook" it posts through SNSManager
 * the bound text "share_text_"+User.languageFile, the bound "share_url" and the image at
 * persistentDataPath/Img/src.png.
 */
using UnityEngine;
using UnityEngine.UI;
using VelriNex;

public class ShareView : MonoBehaviour, IRecieverMessage
{
	public Text uiText;
	
	#region IRecieverMessage implementation

	public void OnRecieve (string callFuncName, GameObject sender, string param)
	{
		Debug.Log ("OnRecieve :" + callFuncName);

		if (callFuncName == "OnTwitter") {
			SNSManager.instance.PostToTwitter(Server.GetBind ("share_text_" + User.languageFile), Server.GetBind ("share_url"), Application.persistentDataPath + "/Img/src.png");
		}

		if (callFuncName == "OnFacebook") {
			SNSManager.instance.PostToFacebook(Server.GetBind ("share_text_" + User.languageFile), Server.GetBind ("share_url"), Application.persistentDataPath + "/Img/src.png");
		}
	}

	#endregion

	private void Start ()
	{
		uiText.text = App.GetLang ("share_popup_detail");
	}
}
