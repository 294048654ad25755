/*
 * Animates one damage number: it rises with a decaying speed, fades out over two seconds and
 * destroys itself, while a shared counter caps how many exist at once.
 */
using UnityEngine;


using UnityEngine.UI;
using VelriNex;

public class DamageDispNum: MonoBehaviour
{
    private UnityEngine.UI.Text uitext = null;
    private float lifetimer = 0.0f;
    private float vy = 0.0f;
    private float ay = 0.0f; 
    /// <summary>
    /// Shared by all instances; a 31st concurrent number destroys itself in Start.
    /// </summary>
    private static int dispcnt = 0;

    // Start is called before the first frame update
    void Start()
    {
        dispcnt++;
        if(dispcnt>30)
        {
            GameObject.Destroy(this.gameObject);
            return;
        }
        vy = 500;
        ay = 0.9f; 
        lifetimer = 2.0f;
	
        // UI初期化
        uitext = this.GetComponent<UnityEngine.UI.Text>();
    }

    void Update()
    {
    	// 寿命が終わったら消える
    	lifetimer = lifetimer - Time.deltaTime;
    	if(lifetimer<0.0f)
    	{
    		GameObject.Destroy(this.gameObject);
    		return ;
    	}

        Vector3 v = this.transform.localPosition;

        // Speed shrinks by 0.9 each frame (500, 450, 405), so the rise slows per frame, not per
        // second.
        vy = (vy) * ay;
        this.transform.localPosition = new Vector3(v.x, v.y+ Time.deltaTime*vy, v.z);
        this.transform.localScale = new Vector3(1,1,1);

        // Alpha is lifetimer/2, so it falls from 1 to 0 over the 2-second life.
        uitext.color = new Color(uitext.color.r, uitext.color.g, uitext.color.b, lifetimer/2.0f);
    }

    // 消えたら（寿命、表示数の上限、シーンの切り替え）表示数から外す
    void OnDestroy()
    {
        dispcnt--;
    }
}
