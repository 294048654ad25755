/*
 * Keeps a single persistent camera, fits its viewport to a 640x1136 design aspect, and switches
 * between named screens by moving the main camera to fixed world positions. Awake computes the
 * viewport rect, then SceneInit builds the scene table and records the starting positions of
 * followObj, which SceneTrans later uses, so followObj must be assigned before Awake.
 */
using UnityEngine;

public class CameraUtility : MonoBehaviour {
	public static CameraUtility instance;


	public static float gameScreenWidth = 640;
	public static float gameScreenHeight = 1136;

	public static float resolutionScale = -1;


 	private int fixWidth;
	private int fixHeight;
	private bool portrait = true;
	private Camera fixedCamera;
 
	public System.Collections.Generic.Dictionary<string, Vector3> scenePos;
	public GameObject[] followObj;
	private string oldScene;
	private Vector3[] followObjPos;

	private void Awake()
	{
		if(instance != null) {
			Destroy(gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(this.gameObject);
		
		fixWidth = Screen.width;
		fixHeight = Screen.height;

		int ContentWidth = 0;
		int ContentHeight = 0;


		if(portrait) {
			ContentWidth = fixHeight;
			ContentHeight = fixWidth;
		} else {
			ContentWidth = fixWidth;
			ContentHeight = fixHeight;
		}

		fixedCamera = GetComponent<Camera> ();
		fixedCamera.rect = calc_aspect(ContentWidth, ContentHeight, out resolutionScale);
		SceneInit();
	}

	//비율을 적용한 rect 계산
	Rect calc_aspect(float width, float height,out float res_scale) {

		// A device narrower than the design (ratio < 1) gets bars top and bottom, a wider one bars
		// left and right; e.g. 1536x2048 gives 0.75 / 0.563 ≈ 1.33, inverted to about 0.75, so the
		// rect is x ≈ 0.12, width ≈ 0.75.
		float baseRatio = gameScreenWidth/gameScreenHeight;
		float deviceRatio = (float)Screen.width/Screen.height;
		float ratio = (deviceRatio / baseRatio);
		Rect rect = new Rect (0,0,1,1);

        if (1 > ratio) {
			rect.x = 0;
			rect.width = 1;
			rect.y = (1 - ratio) / 2;
			rect.height = ratio;
            res_scale = Screen.width / width;
		} else {
			ratio = 1 / ratio;
			rect.x = (1 - ratio) / 2;
			rect.width = ratio;
			rect.y = 0;
			rect.height = 1;
            res_scale = Screen.height / height;
		}
		return rect;
	}


	private void SceneInit() {
		// Shifts every scene by half the design size, so HomeScene's camera position is (320,
		// -568, -15).
		Vector3 common = new Vector3(gameScreenWidth/2,-gameScreenHeight/2,-15);

		scenePos = new System.Collections.Generic.Dictionary<string, Vector3>();
		scenePos.Add("HomeScene",new Vector3( 0,  0, 0) + common);
		scenePos.Add("ShopScene",new Vector3( 1300, -1940, 0) + common);
		scenePos.Add("HistoryScene",new Vector3( 2600, -3880, 0) + common);
		scenePos.Add("StoryModeScene",new Vector3( 3900, -5850, 0) + common);
		scenePos.Add("LoadingScene",new Vector3( 5200, -7820, 0) + common);

		followObjPos = new Vector3[followObj.Length];

		for(int i = 0 ; i < followObj.Length ; ++i) {
			if(followObj[i] == null) {
				followObjPos[i] = new Vector3(320,-480,-14);
			} else {
				followObjPos[i] = followObj[i].transform.position;
			}
		}
	}

	public void SceneTrans(string nextScene) {

		if(VelriNex.App.sceneName != nextScene) {
			oldScene = VelriNex.App.sceneName;
			VelriNex.App.sceneName = nextScene;
			// An unknown scene name throws KeyNotFoundException from the dictionary lookup.
			Camera.main.transform.position = scenePos[nextScene];
			for(int i = 0 ; i < followObj.Length ; ++i) {
				if(followObj[i] == null)continue;
				Vector3 v = Vector3.zero;
				// Positions are kept relative to the point (320, -480): an object recorded at
				// (400, -500, -14) lands at (1700, -2528, -14) in ShopScene, whose camera sits at
				// (1620, -2508).
				v.x = scenePos[nextScene].x + followObjPos[i].x - 320;
				v.y = scenePos[nextScene].y + followObjPos[i].y + 480;
				v.z = followObjPos[i].z;
				followObj[i].transform.position = v;
			}
		}
	}

	/// <summary>
	/// Only one previous scene is remembered, so two calls in a row swap back and forth between the
	/// same two scenes.
	/// </summary>
	public void BackTrans() {
		SceneTrans(oldScene);
	}






}
