/*
 * Spawns floating damage numbers: the first instance to start becomes the shared static instance
 * and loads the prefab, and Init places a copy under itself at the given x,y, fully opaque.
 */
using UnityEngine;


using UnityEngine.UI;
using VelriNex;

public class DamageDisp: MonoBehaviour
{
    private GameObject prefab = null;

    public static DamageDisp instance = null;

    // Start is called before the first frame update
    void Start()
    {
    	if (null!=DamageDisp.instance)
		{
	    	// Later duplicates remove only this component; their GameObject stays.
	    	GameObject.Destroy(this);
    		return;
	    }

    	DamageDisp.instance = this;

        prefab = Resources.Load<GameObject>("Prefab/DamageDispNum");
    }
    
    public void Init(string text, Vector3 v)
    {   
		GameObject disp = Instantiate(prefab);
		disp.transform.SetParent(this.transform);
		disp.transform.localPosition = new Vector3(v.x, v.y, 0);
		disp.transform.localScale = new Vector3(1, 1, 1);

		UnityEngine.UI.Text uiText = disp.GetComponent<UnityEngine.UI.Text>();
		uiText.text = text;
		Color col = uiText.color;
		uiText.color = new Color(col.r, col.g, col.b, 1);
    }
}
