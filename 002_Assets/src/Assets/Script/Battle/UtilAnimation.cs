/*
 * Plays a scripted animation on a UI Image from comma-separated command strings. Update parses one
 * command each time the interval elapses unless a "none" pause runs, and separately slides the
 * parent for "move". A "change" command picks which UtilAnimation on the same GameObject runs, by
 * animName.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UtilAnimation : MonoBehaviour {

	public string animName = string.Empty;
	public bool isLoop = false;
	public bool isInited = false;
	public bool isAnimating = false;
	public bool isCommandLog = true;
	/// <summary>
	/// Each entry is a command name followed by its arguments, e.g. "move,r0,0,r100,0,0.5" or
	/// "fadein,1".
	/// </summary>
	public string[] command = null;

	private UnityEngine.UI.Image uiimage = null;

	private float changeIntervalTime = 0.0f;
	private float animTimer = 0.0f; //アニメーション用タイマー
	private int animCnt = 0; // どのコマンド目か

	private float fadeinTimer = 0.0f; //fadeinタイマー
	private float fadeinTime = 0.0f; //fadeinタイマー

	private float fadeoutTimer = 0.0f; //fadeoutタイマー
	private float fadeoutTime = 0.0f; //fadeoutタイマー

	private float sx = 0.0f;
	private float sy = 0.0f;
	private float gx = 0.0f;
	private float gy = 0.0f;
	private float dt = 0.0f;
    private float moveTimer = 0.0f;
	private float noneTimer = 0.0f;


	// Use this for initialization
	void Start () {
		// UIを取得しておく
		this.uiimage = this.GetComponent<UnityEngine.UI.Image>();
	}
	
	// Update is called once per frame
	void Update () {

		// Stopping clears isInited, so the next start resets the interval to 0 and begins again at
		// command 0.
		if(!this.isAnimating) { this.isInited = false; return; }

		if(!this.isInited)
		{
			this.isInited = true;
			this.changeIntervalTime = 0.0f;
			this.animTimer = 0.0f;
			this.animCnt = 0;
		}

		// コマンド実行
		// noneタイマー
		if(this.noneTimer > 0.0f)
		{
			this.noneTimer -= Time.deltaTime;
			if(this.noneTimer <= 0.0f)
			{
				this.noneTimer = 0.0f;
			}
		}
		else
		{
			animTimer += Time.deltaTime;	
			// With the starting interval of 0, one command is parsed every frame until an
			// "interval" command sets a delay.
			if(this.animTimer >= this.changeIntervalTime)
			{
				this.animTimer = 0.0f;
				ParseImgCommand();				
			}
		}

		// move
		if(this.moveTimer > 0.0f)
		{
			this.moveTimer -= Time.deltaTime;
			if(this.moveTimer <= 0.0f)
			{
				this.transform.parent.localPosition = new Vector3(this.gx, this.gy, 0);
				this.moveTimer = 0.0f;
			}
			else
			{
				// t falls from 1 to 0, so the parent slides from start to goal; e.g. dt 0.5 with
				// 0.25 left gives the midpoint.
				float t = this.moveTimer / this.dt;
				this.transform.parent.localPosition = new Vector3(this.gx * (1.0f-t) + this.sx * t, this.gy * (1.0f-t) + this.sy * t, 0);
			}
		}
	}
		

	void ParseImgCommand()
	{
		// post fade-out
		if(fadeoutTimer > 0.0f)
		{
			fadeoutTimer -= Time.deltaTime;
			uiimage.color = new Color(1.0f,1.0f,1.0f, fadeoutTimer/fadeoutTime);
			return ;
		}
		else if(fadeinTimer > 0.0f)
		{
			// post fade-in
			fadeinTimer -= Time.deltaTime;
			uiimage.color = new Color(1.0f,1.0f,1.0f,1.0f - fadeinTimer/fadeinTime);
			return;
		}

		// パースする
		if(animCnt>=command.Length)
		{
			animCnt = 0;
			if(!isLoop)
			{
				// 終了	
				this.isAnimating = false;
				return ;
			}
		}

		string[] parse = command[animCnt].Split(","[0]);
		
		if("color"==parse[0])
		{
			// 即適用
			this.CommandColor(parse);
		}
		else if("move"==parse[0])
		{
            this.CommandMove(parse);
		}
		else if("fadein"==parse[0])
		{
			// 即適用
			float.TryParse(parse[1], out this.fadeinTime);
			this.fadeinTimer = this.fadeinTime;
		}
		else if("fadeout"==parse[0])
		{
			// 即適用
			float.TryParse(parse[1], out this.fadeoutTime);
			this.fadeoutTimer = this.fadeoutTime;
		}
		else if("sprite" == parse[0])
		{
			// 即適用
			this.uiimage.sprite = Resources.Load<Sprite>(parse[1]);
			if(null!=this.uiimage.sprite)
			{
				this.uiimage.rectTransform.sizeDelta = new Vector2(this.uiimage.sprite.rect.width, this.uiimage.sprite.rect.height);
			}			
		}
		else if("msprite" == parse[0])
		{
			// 即適用
			this.uiimage.sprite = Array.Find(Resources.LoadAll<Sprite>(parse[1]) , s => s.name.Equals(parse[2]));
		}
		else if("interval" == parse[0])
		{
			// 即適用
			float.TryParse(parse[1], out this.changeIntervalTime);
		}
		else if("send" == parse[0])
		{
			// Passes parse[2] as the function name, the parent as sender and parse[3] as param to
			// the object found by name.
			ExecuteEvents.Execute<IRecieverMessage>
			( 
		        target: GameObject.Find(parse[1]), 
		        eventData: null,
		        functor: (recieveTarget, y) => recieveTarget.OnRecieve( parse[2], this.transform.parent.gameObject , parse[3] )
			);
		}
		else if("none" == parse[0])
		{
			// 即適用
			float.TryParse(parse[1], out this.noneTimer);
		}
		else if("destroy" == parse[0])
		{
			// 即適用
			GameObject.Destroy(this.gameObject);
		}

		// 戦闘の妨げにならないように再起にならないようにしておく
		if("change" == parse[0])
		{
			// Starts the sibling whose animName matches and stops all others on this GameObject;
			// "change" does not advance the index.
			foreach(UtilAnimation anim in this.GetComponents<UtilAnimation>())
			{
				if(anim.animName == parse[1])
				{
					// アニメーション開始
					anim.isAnimating = true;
				}
				else
				{
					// アニメーションストップ
					anim.isAnimating = false;
				}
			}
		}
		else
		{
			// 次の行へ
			animCnt ++;
		}
	}

	/// <summary>
	/// Reads four floats as red, green, blue and alpha; an unparsable value becomes 0.
	/// </summary>
	private void CommandColor(string[] parse)
	{
		// マスクに対して色を変化させる			
		float r = 0.0f;
		float g = 0.0f;
		float b = 0.0f;
		float a = 0.0f;
		float.TryParse(parse[1], out r);
		float.TryParse(parse[2], out g);
		float.TryParse(parse[3], out b);
		float.TryParse(parse[4], out a);
		uiimage.color = new Color(r,g,b,a);			
	}

	/// <summary>
	/// Each coordinate is an absolute number or "r" plus an offset from the parent's current
	/// position, e.g. "r-50" with parent x 100 gives 50; parse[5] is the duration in seconds.
	/// </summary>
	private void CommandMove(string[] parse)
	{
		//メイン処理
		if(!float.TryParse(parse[1], out this.sx))
		{
			if(parse[1][0] == 'r'){
				float.TryParse(parse[1].Replace("r", string.Empty), out this.sx);
				this.sx = this.sx + this.transform.parent.localPosition.x;
			}
		}
		if(!float.TryParse(parse[2], out this.sy))
		{
			if(parse[2][0] == 'r'){
				float.TryParse(parse[2].Replace("r", string.Empty), out this.sy);
				this.sy = this.sy + this.transform.parent.localPosition.y;
			}
		}
		if(!float.TryParse(parse[3], out this.gx))
		{
			if(parse[3][0] == 'r'){
				float.TryParse(parse[3].Replace("r", string.Empty), out this.gx);
				this.gx = this.gx + this.transform.parent.localPosition.x;
			}
		}
		if(!float.TryParse(parse[4], out this.gy))
		{
			if(parse[4][0] == 'r'){
				float.TryParse(parse[4].Replace("r", string.Empty), out this.gy);
				this.gy = this.gy + this.transform.parent.localPosition.y;
			}
		}
		float.TryParse(parse[5], out this.dt);
		this.moveTimer = this.dt;
	}
}
