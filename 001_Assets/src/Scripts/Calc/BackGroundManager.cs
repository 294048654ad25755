/*
 * Schedules a repeating local notification while the app is paused and, on resume, cancels it and
 * credits production earned while away. Init waits until the loaded level is no longer "Start",
 * keeps the object across scene loads, then sets isInit; pause events before that are ignored. On
 * resume, ServerManager.GetNowTime runs first, and only a successful result leads to
 * OnBackGroundCalc, which compares VelriNex.App.resumeTimer with oldResumeTimer.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;


public class BackGroundManager : MonoBehaviour {
	/// <summary>
	/// Static so the id picked when pausing is still known when the resume call cancels that same
	/// notification.
	/// </summary>
	static int rndNotifyID = 0;

	private bool isInit;
	private int intervalCalc;
	private double backgroundSpeed;
	public bool isCalced;

	private void Start() {
		isInit = false;
		StartCoroutine(Init());
	}

	private IEnumerator Init()
	{
		while(true) {
			if(Application.loadedLevelName != "Start")break;
			yield return new WaitForSeconds(0.1f);

		}
		DontDestroyOnLoad(gameObject);

		int i = 0;
		StringBuilder sb = new StringBuilder();
		string[] mes = {
			"mes_statusbar_",
			"mes_title_",
			"mes_subtitle_",
		};

		for(int j = 0 ; j < mes.Length ; ++j) {
			i = 0;

			while(VelriNex.App.GetLang(mes[j] + i) != string.Empty) {
				sb.Append(mes[j] + i + ":" + VelriNex.App.GetLang(mes[j] + i) + ",");
				++i;
			}
		}



		isInit = true;
	}

	private void OnApplicationPause(bool pauseStatus) {
		if(!isInit)return;

		long notificationTime, repeatingTime;
		long.TryParse(VelriNex.App.GetLang("notification_start_time"), out notificationTime);
		long.TryParse(VelriNex.App.GetLang("repeating_interval"), out repeatingTime);

		if(pauseStatus) {
			// Random.Range with int arguments excludes the upper bound, so ids fall in 0 to 65534.
			rndNotifyID = UnityEngine.Random.Range(0, 65535);

			Color32 color = new Color32(255, 68, 68, 255);
			Debug.Log("Send LocalNotification:" + rndNotifyID);
			LocalNotification.SendRepeatingNotification(rndNotifyID,
			                notificationTime, repeatingTime,
			                VelriNex.App.GetLang("mes_title_0"),
			                VelriNex.App.GetLang("mes_subtitle_0"),
			                color);
		} else {
			LocalNotification.CancelNotification(rndNotifyID);
			StartCoroutine(ServerManager.instance.GetNowTime((bool res2) => {
				if(res2) {
					OnBackGroundCalc();
					ReviewManager.instance.CheckPoint_Pause();
					TapjoyLib.instance.GetTapPoints();
				}
			}));
		}
	}

	private void OnBackGroundCalc() {
		long oldResumeTimer = VelriNex.App.oldResumeTimer;
		long resumeTimer = VelriNex.App.resumeTimer;
		// A non-positive old timer means there is no earlier time to compare against, so nothing
		// is credited.
		if(oldResumeTimer <= 0)return;
		long notificationTime, repeatingTime;
		long.TryParse(VelriNex.App.GetLang("notification_start_time"), out notificationTime);
		long.TryParse(VelriNex.App.GetLang("repeating_interval"), out repeatingTime);

		Debug.Log("now:" + resumeTimer + "/old:" + oldResumeTimer + "/notifyStart:" + notificationTime + "/repeat:" + repeatingTime);

		// An absence shorter than notification_start_time earns nothing; the same value sets the
		// delay of the first notification when pausing.
		if(Mathf.Abs(resumeTimer - oldResumeTimer) < notificationTime) {
			return;
		}

		// Counts whole repeating intervals minus one, clamped at zero, and the product adds the
		// one back: elapsed 7200 with interval 3600 gives 2 - 1 = 1, so calcTotal is
		// GetEnemyGold(floor) times 2; an absence shorter than one interval still pays once.
		long calcBefore = (long)Mathf.Abs(resumeTimer - oldResumeTimer) / repeatingTime - 1;	
		if(calcBefore < 0)calcBefore = 0;
		double calcTotal = VelriNex.Calc.GetEnemyGold(VelriNex.App.floor) * (calcBefore + 1);
		if(calcTotal > 0) {
			VelriNex.App.AddProd(calcTotal);
			DialogManager.instance.SetLabel("YES", "NO", "CLOSE");
			DialogManager.instance.ShowSubmitDialog(string.Format(VelriNex.App.GetLang("get_prod_mes"), VelriNex.App.FormatDoubleUnit(calcTotal, false)), (bool res2) => {
			});	
		}
	}
}
