/*
 * Builds the game's manager singletons as children of one persistent object and keeps that object
 * unique. Awake creates the managers needed at once plus the camera helpers; Start then waits for
 * ServerManager.isServerInited and adds the rest one at a time with short pauses, blocking on each
 * ad manager's isInited before going on. isInitedAllManager becomes true only after the last step.
 */
using UnityEngine;
using System.Collections;

public class ManagerManager : MonoBehaviour {
	public static ManagerManager instance = null;
	private const float WAIT_TIME = 0.05f;

	public bool isInitedAllManager;

	private void Awake() {
		if(instance != null) {
			Destroy(gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(gameObject);
		gameObject.name = GetType().ToString();

		GameObject managerInScene;

		// Each manager is created only while its static instance is still null, so one already
		// present in the scene is reused rather than duplicated.
		if(DialogManager.instance == null) {
			managerInScene = new GameObject();
			managerInScene.transform.SetParent(transform);
			managerInScene.AddComponent<DialogManager>();
		}
		if(ServerManager.instance == null) {
			managerInScene = new GameObject();
			managerInScene.transform.SetParent(transform);
			managerInScene.AddComponent<ServerManager>();
		}
		if(AD_Chartboost.instance == null) {
			managerInScene = new GameObject();
			managerInScene.transform.SetParent(transform);
			managerInScene.AddComponent<AD_Chartboost>();
		}
		if(AD_NoahManager.instance == null) {
			managerInScene = new GameObject();
			managerInScene.transform.SetParent(transform);
			managerInScene.AddComponent<AD_NoahManager>();
		}
		// Requires an object tagged MainCamera in the first scene; CameraUtility's Awake runs as
		// soon as it is added here.
		managerInScene = GameObject.FindGameObjectWithTag("MainCamera");
		if(managerInScene.GetComponent<CameraUtility>() == null) {
			managerInScene.AddComponent<CameraUtility>();
		}
		if(managerInScene.GetComponent<ScreenShotCamera>() == null) {
			managerInScene.AddComponent<ScreenShotCamera>();
		}


		managerInScene = Instantiate(Resources.Load("Prefab/ManagerManager/SubCamera") as GameObject);
		managerInScene.transform.SetParent(transform);
		managerInScene.name = "SubCamera";

		managerInScene = Instantiate(Resources.Load("Prefab/ManagerManager/CoverManager") as GameObject);
		managerInScene.transform.SetParent(transform);
		managerInScene.name = "CoverManager";

	}

	private IEnumerator Start()
	{
		// ServerManager was created in Awake, so its instance exists for this poll; everything
		// below starts only after it reports ready.
		while(!ServerManager.instance.isServerInited) {
			yield return new WaitForSeconds(WAIT_TIME);
		}

		GameObject managerInScene;
		if(InputManager2.instance == null) {
			managerInScene = new GameObject();
			managerInScene.transform.SetParent(transform);
			managerInScene.AddComponent<InputManager2>();
		}

		yield return new WaitForSeconds(WAIT_TIME);

		if(SNSManager.instance == null) {
			managerInScene = new GameObject();
			managerInScene.transform.SetParent(transform);
			managerInScene.AddComponent<SNSManager>();
		}
		yield return new WaitForSeconds(WAIT_TIME);


		if(ReviewManager.instance == null) {
			managerInScene = new GameObject();
			managerInScene.transform.SetParent(transform);
			managerInScene.AddComponent<ReviewManager>();
		}

		yield return new WaitForSeconds(WAIT_TIME);



		if(AD_AdMob.ins == null) {
			managerInScene = new GameObject();
			managerInScene.transform.SetParent(transform);
			AD_AdMob admob = managerInScene.AddComponent<AD_AdMob>();
			while(!admob.isInited) {
				yield return new WaitForSeconds(WAIT_TIME);
			}
		}

		if(AD_AMoAdManager.ins == null) {
			GameObject indicator = Instantiate(Resources.Load("Prefab/ManagerManager/AMoAdIndicator") as GameObject);
			managerInScene = new GameObject();
			managerInScene.transform.SetParent(transform);

			indicator.transform.SetParent(managerInScene.transform);


			// The indicator is assigned after AddComponent, so that component sees it from its
			// Start onward but not during its Awake.
			AD_AMoAdManager amoad = managerInScene.AddComponent<AD_AMoAdManager>();
			amoad.indicator = indicator;

			while(!amoad.isInited) {
				yield return new WaitForSeconds(WAIT_TIME);
			}
		}

		if(AdManager.instance == null) {
			managerInScene = new GameObject();
			managerInScene.transform.SetParent(transform);
			AdManager admanager = managerInScene.AddComponent<AdManager>();

			while(!admanager.isInited) {
				yield return new WaitForSeconds(WAIT_TIME);
			}
		}

		if(InAppBillingManager.instance == null) {
			managerInScene = new GameObject();
			managerInScene.transform.SetParent(transform);

			// OpenIABEventManager is added alongside InAppBillingManager, which subscribes to its
			// static events in OnEnable.
			managerInScene.AddComponent<OpenIABEventManager>();
			managerInScene.AddComponent<InAppBillingManager>();
		}

		yield return new WaitForSeconds(WAIT_TIME);


		if(MemoryManager.instance == null) {
			managerInScene = new GameObject();
			managerInScene.AddComponent<MemoryManager>();
			managerInScene.transform.SetParent(transform);
		}

		isInitedAllManager = true;
	}
}
