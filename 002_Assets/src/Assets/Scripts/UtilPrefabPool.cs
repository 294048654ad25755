/*
 * Keeps copies of a prefab as children of this object. Start makes count copies, and GetInstance
 * reactivates the first copy whose activeSelf is false, or else adds one more. Each copy is named
 * with its pool index, so AutoProd_{0} gives AutoProd_0, AutoProd_1 and so on.
 */
using UnityEngine;
using System.Collections.Generic;

// プレハブのコピーを子要素として作り置きし、使い回す
public class UtilPrefabPool : MonoBehaviour {
	public GameObject prefab;
	public int count;
	public string nameFormat = "{0}"; // {0} は0からの番号

	private List<GameObject> pool = new List<GameObject> ();

	// 今アクティブなコピーの数
	public int activeCnt {
		get { return pool.FindAll (go => go.activeSelf).Count; }
	}

	void Start () {
		for (int i = 0; i < count; i++) {
			Create ();
		}
	}

	// 非アクティブなコピーを使い回す。無ければ作る
	public GameObject GetInstance () {
		GameObject go = pool.Find (g => !g.activeSelf);
		if (go == null) {
			go = Create ();
		}
		go.SetActive (true);
		return go;
	}

	private GameObject Create () {
		GameObject go = Instantiate (prefab);
		go.name = nameFormat.Replace ("{0}", pool.Count.ToString ());
		go.transform.SetParent (transform);
		pool.Add (go);
		return go;
	}
}
