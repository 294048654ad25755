/*
 * Makes loopCnt copies of targetObj on startup and places them in a grid under the same parent,
 * then destroys the template.
 */
using UnityEngine;

public class ToolOnHierachy : MonoBehaviour {
	public GameObject targetObj;
	public string objName;
	public int loopCnt;
	public float dx;
	public float dy;
	// Use this for initialization
	void Start () {
		for(int i=0; i<loopCnt; i++ ){
			GameObject obj = Object.Instantiate (targetObj);
			// "{0}" in objName becomes the 1-based copy index, so "Item_{0}" gives Item_1, Item_2,
			// and so on.
			obj.name = objName.Replace ("{0}",""+(i+1));
			obj.transform.SetParent (targetObj.transform.parent);
			// The offset grows by i, so the first copy sits exactly where the template was.
			obj.transform.localPosition = targetObj.transform.localPosition + new Vector3 (dx*i,dy*i, 0);
			obj.transform.localScale = targetObj.transform.localScale;
		}
		Destroy (targetObj);
	}
}
