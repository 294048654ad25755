// Stand-ins for the ad and offer-wall network SDKs' managers (Tapjoy, Chartboost, Noah, IGAWorks,
// CA Reward, AdStir). No network is reached: each is a MonoBehaviour whose Awake sets instance,
// and each call is logged.
using UnityEngine;

namespace Tapjoy {
	// Tapjoy SDK の名前空間 (AD_AMoAdManager が using する)。中身は使われない
	public class TJPlacement { }
}

public class TapjoyLib : MonoBehaviour {
	public static TapjoyLib instance = null;

	private void Awake() { instance = this; }

	public void GetTapPoints() { Debug.Log("[Tapjoy] GetTapPoints"); }
	public void NotifyPid(string pid) { Debug.Log("[Tapjoy] NotifyPid " + pid); }
	public void GetShowOffers() { Debug.Log("[Tapjoy] GetShowOffers: offer wall opened"); }
}

public class AD_Chartboost : MonoBehaviour {
	public static AD_Chartboost instance = null;

	private void Awake() { instance = this; }
}

public class AD_NoahManager : MonoBehaviour {
	public static AD_NoahManager instance = null;

	private void Awake() { instance = this; }

	public void OpenWall() { Debug.Log("[Noah] OpenWall: offer wall opened"); }

	// オファーウォールはある
	public bool IsOpenWallCheck() { return true; }
}

public class AD_IGAWorks : MonoBehaviour {
	public static AD_IGAWorks instance = null;

	private void Awake() { instance = this; }

	public void FirstTimeExperience(string name) { Debug.Log("[IGAWorks] FirstTimeExperience " + name); }
}

public class CARewardManager : MonoBehaviour {
	public static CARewardManager instance = null;

	private void Awake() { instance = this; }

	public void OnOpen() { Debug.Log("[CAReward] OnOpen: offer wall opened"); }
}

public class AdstirVideoReward : MonoBehaviour {
	public static AdstirVideoReward instance = null;

	private void Awake() { instance = this; }

	public void Load(int spot) { Debug.Log("[AdStir] Load video reward " + spot); }
}
