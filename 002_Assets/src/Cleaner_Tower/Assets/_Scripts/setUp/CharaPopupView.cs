/*
 * Shows a popup with one character's image, title with level, description and power stat, and
 * posts that character's image to Twitter or Facebook. The character number and evolution stage
 * both come from CheatCheck's bind table. OnEnable fills the popup each time it opens, and
 * OnRecieve reads the same two values to build the share image path.
 */
using UnityEngine;
using UnityEngine.UI;
using VelriNex;
using System;

public class CharaPopupView : MonoBehaviour,IRecieverMessage {
	private GameObject Img_Chara;
	private Image uiImg_Chara;
	private Text uiText_Title;
	private Text uiText_Detail;
	private Text uiText_Param;

	public void OnRecieve(string callFuncName, GameObject sender, string param){
		Debug.Log ("OnRecieve :" + callFuncName);
		// selectNum and charaEvo are both 1-based, so character 2 at stage 3 uses row App.chara[1]
		// and the file chara_popup/2_3.png.
		int selectNum = (int)CheatCheck.instance.bind["selectNum"];
		int charaEvo = (int)CheatCheck.instance.bind["charaEvo"];

		if (callFuncName == "OnTwitter") {
			SNSManager.instance.PostToTwitter (Server.GetBind ("share_text_" + User.languageFile, 0), Server.GetBind ("share_url", 0),
				Application.persistentDataPath + "/chara_popup/" + selectNum + "_" + charaEvo + ".png");
		}
		if (callFuncName == "OnFacebook") {
			SNSManager.instance.PostToFacebook (Server.GetBind ("share_text_" + User.languageFile, 0), Server.GetBind ("share_url", 0), 
				Application.persistentDataPath + "/chara_popup/" + selectNum + "_" + charaEvo + ".png");
		}
	}

	/// <summary>
	/// The UI references are looked up only on the first enable. The contents are refreshed on
	/// every enable.
	/// </summary>
	void OnEnable(){
		if (Img_Chara == null) {
			Img_Chara = gameObject.FindDeep ("Img_Chara");
		}
		if (uiImg_Chara == null) {
			uiImg_Chara = gameObject.FindDeep ("Img_Chara").GetComponent<Image>();
		}
		if (uiText_Title == null) {
			uiText_Title = gameObject.FindDeep ("Text_Title").GetComponent<Text>();
		}
		if (uiText_Detail == null) {
			uiText_Detail = gameObject.FindDeep ("Text_Detail").GetComponent<Text>();
		}
		if (uiText_Param == null) {
			uiText_Param = gameObject.FindDeep ("Text_Param").GetComponent<Text>();
		}

		int selectNum = (int)CheatCheck.instance.bind["selectNum"];
		int charaEvo = (int)CheatCheck.instance.bind["charaEvo"];
		Img_Chara.GetComponent<ImageSetterAfterLoading>().path = "chara_popup/" + selectNum + "_" + charaEvo;
		Img_Chara.GetComponent<ImageSetterAfterLoading>().Load();

		// The TITLE column holds one name per evolution stage, separated by '|'. For example,
		// "A|B|C" with charaEvo 2 gives "B".
		string[] charaEvoArr = App.chara [selectNum - 1] [(int)CHARA_CSV.TITLE].Split ('|');
		int lv = App.charaNum [selectNum-1];
		uiText_Title.text = charaEvoArr [charaEvo - 1]+" lv."+lv;

		uiText_Detail.text = App.Rep(App.chara [selectNum - 1][(int)CHARA_CSV.DETAIL]);
		// Character 1 shows tap power and the others show damage per second, matching InitAppData,
		// where App.touchPower comes from the first character.
		if (selectNum == 1) {
			uiText_Param.text = App.FormatDoubleUnit(App.touchPower,false) +App.GetLang("touchpower");
		} else {
			uiText_Param.text = App.FormatDoubleUnit(App.charaSpeed [selectNum-1],false)+App.GetLang("dps");
		}
	}



}
