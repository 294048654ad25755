using UnityEngine;

public class ToolOnHierachy : MonoBehaviour {
	public GameObject targetObj;
	public string objName;
	public int loopCnt;
	public float dx;
	public float dy;
	// Use this for initialization
	void Start () {
		for(int count1=0; count1<loopCnt; count1++ ){
			GameObject obj = Object.Instantiate (targetObj);
			obj.name = objName.Replace ("{0}",""+(count1+1));
			obj.transform.SetParent (targetObj.transform.parent);
			obj.transform.localPosition = targetObj.transform.localPosition + new Vector3 (dx*count1,dy*count1, 0);
			obj.transform.localScale = targetObj.transform.localScale;
		}
		Destroy (targetObj);
	}
}
