/*
 * Download progress screen. Each frame it lights hearts in proportion to the ZipDownloader
 * progress and shows a remaining/max counter. It loads the "Main" scene once App.isFinish is set.
 */
using UnityEngine;
using UnityEngine.UI;
using VelriNex;

/// <summary>
/// 起動時のアセットDL画面.
/// </summary>
public class LoadingView : MonoBehaviour
{
	/// <summary>
	/// 説明などが表示されるUIText.
	/// </summary>
	private Text Text_Mes;
	
	/// <summary>
	/// 進捗が表示されるUIText.
	/// </summary>
	private Text Text_Progress;
	
	/// <summary>
	/// 進捗ゲージに表示するUIImage.
	/// </summary>
	private Image[] Img_Heart;

	// Use this for initialization
	void Start ()
	{
		Text_Mes = transform.FindDeep ("Text_Mes").GetComponent<Text> ();
		Text_Progress = transform.FindDeep ("Text_Progress").GetComponent<Text> ();
		Text_Progress.text = string.Empty;
		
		// 進捗演出の為のUIImage
		Img_Heart = new Image[9];
		// Expects nine children named Img_Heart_1 to Img_Heart_9.
		for (int i = 0; i < Img_Heart.Length; i++) {
			Img_Heart [i] = transform.FindDeep ("Img_Heart_" + (i + 1)).GetComponent<Image> ();
		}
	}

	/// <summary>
	/// 毎フレーム更新.
	/// </summary>
	void Update ()
	{
		Text_Mes.text = App.GetLang ("download_annotation");
		
		// 進捗をUIImageに表示する
		for (int i = 0; i < Img_Heart.Length; i++) {
			// Heart i lights when i <= floor(progress × 9). At 0.5 the limit is 4, so five hearts
			// show, and the first heart shows even at zero progress.
			if (i <= (int)(ZipDownloader.instance.progress * Img_Heart.Length)) {
				Img_Heart [i].enabled = true;
			} else {
				Img_Heart [i].enabled = false;
			}
		}
		
		// MAXステージが用意する量を減らす都合、ディスプレイ上の"現在進捗/MAX"は[1/1]が最初に表示されるように計算する
		if (ZipDownloader.instance.downloadProgressMax - ZipDownloader.instance.downloadProgress <= 0) {
			Text_Progress.text = "1/1";
		} else {
			// With max 10 and progress 3 this shows "7/10", counting down the remaining items.
			Text_Progress.text = (ZipDownloader.instance.downloadProgressMax - ZipDownloader.instance.downloadProgress) + "/" + ZipDownloader.instance.downloadProgressMax;
		}
		if (App.isFinish) Application.LoadLevel("Main");
	}
}
