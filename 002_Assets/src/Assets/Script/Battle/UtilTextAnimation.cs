/*
 * Runs the same command-list scheme as UtilAnimation on a Text component, moving its own transform
 * instead of the parent's. Commands cover color, move, fades, text, interval, pause, destroy and a
 * message always sent to "BattleMainController"; every command advances the index, since there is
 * no "change".
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent (typeof (Text))]
public class UtilTextAnimation : MonoBehaviour {

	public bool isLoop = false;
	public bool isInited = false;
	public bool isAnimating = false;
	/// <summary>
	/// Each entry is a command name then its comma-separated arguments, e.g. "text,Hello" or
	/// "interval,0.1".
	/// </summary>
	public string[] command = null;

	private UnityEngine.UI.Text uitext = null;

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
		this.uitext = this.GetComponent<UnityEngine.UI.Text>();
	}
	
	// Update is called once per frame
	void Update () {

		// Stopping clears isInited so the next start restarts at command 0 with interval 0.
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
		if(this.noneTimer>0.0f)
		{
			this.noneTimer -= Time.deltaTime;
			if(this.noneTimer<=0.0f)
			{
				this.noneTimer = 0.0f;
			}
		}
		else
		{
			animTimer += Time.deltaTime;	
			if(this.animTimer >= this.changeIntervalTime)
			{
				this.animTimer = 0.0f;
				this.ParseTextCommand();				
			}
		}

		// move
		if(this.moveTimer > 0.0f)
		{
			this.moveTimer -= Time.deltaTime;
			if(this.moveTimer <= 0.0f)
			{
				this.transform.localPosition = new Vector3(this.gx, this.gy, 0);
				this.moveTimer = 0.0f;
			}
			else
			{
				// t goes from 1 to 0 over dt; e.g. dt 2 with 0.5 left gives t 0.25, three quarters
				// of the way to the goal.
				float t = this.moveTimer / this.dt;
				this.transform.localPosition = new Vector3(this.gx * (1.0f-t) + this.sx * t, this.gy * (1.0f-t) + this.sy * t, 0);
			}
		}
	}
		

	void ParseTextCommand()
	{

		// post fade-out
		if(fadeoutTimer > 0.0f)
		{
			fadeoutTimer -= Time.deltaTime;
			uitext.color = new Color(1.0f,1.0f,1.0f, fadeoutTimer/fadeoutTime);
			return ;
		}
		else if(fadeinTimer > 0.0f)
		{
			// post fade-in
			fadeinTimer -= Time.deltaTime;
			uitext.color = new Color(1.0f,1.0f,1.0f,1.0f - fadeinTimer/fadeinTime);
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
			float r = 0.0f;
			float g = 0.0f;
			float b = 0.0f;
			float a = 0.0f;
			float.TryParse(parse[1], out r);
			float.TryParse(parse[2], out g);
			float.TryParse(parse[3], out b);
			float.TryParse(parse[4], out a);
			uitext.color = new Color(r,g,b,a);
		}
		else if("move"==parse[0])
		{
			// 即適用
			if(!float.TryParse(parse[1], out this.sx))
			{
				if(parse[1][0] == 'p'){
					// 今の場所
					this.sx = this.transform.localPosition.x;
				}
				else if(parse[1][0] == 'r'){
					float.TryParse(parse[1].Replace("r", string.Empty), out this.sx);
					this.sx = this.sx + this.transform.localPosition.x;
				}
			}
			if(!float.TryParse(parse[2], out this.sy))
			{
				if(parse[2][0] == 'p'){
					// 今の場所
					this.sy = this.transform.localPosition.y;
				}
				else if(parse[2][0] == 'r'){
					float.TryParse(parse[2].Replace("r", string.Empty), out this.sy);
					this.sy = this.sy + this.transform.localPosition.y;
				}
			}
			if(!float.TryParse(parse[3], out this.gx))
			{
				if(parse[3][0] == 'p'){
					// 今の場所
					this.gx = this.transform.localPosition.x;
				}
				else if(parse[3][0] == 'r'){
					float.TryParse(parse[3].Replace("r", string.Empty), out this.gx);
					this.gx = this.gx + this.transform.localPosition.x;
				}
			}
			if(!float.TryParse(parse[4], out this.gy))
			{
				if(parse[4][0] == 'p'){
					// 今の場所
					this.gy = this.transform.localPosition.y;
				}
				else if(parse[4][0] == 'r'){
					float.TryParse(parse[4].Replace("r", string.Empty), out this.gy);
					this.gy = this.gy + this.transform.localPosition.y;
				}
			}

			// Unlike UtilAnimation the text jumps to the start point at once, then Update
			// interpolates toward the goal.
			this.transform.localPosition = new Vector3(this.sx, this.sy, 0.0f);
			float.TryParse(parse[5], out this.dt);
			this.moveTimer = this.dt;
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
		else if("text" == parse[0])
		{
			// 即適用			
			this.uitext.text = parse[1];
		}
		else if("interval" == parse[0])
		{
			// 即適用
			float.TryParse(parse[1], out this.changeIntervalTime);
		}
		else if("send" == parse[0])
		{
			// Sends parse[1] as the function name with this object as sender and parse[2] as
			// param.
			ExecuteEvents.Execute<IRecieverMessage>
			( 
		        target: GameObject.Find("BattleMainController"), 
		        eventData: null,
		        functor: (recieveTarget, y) => recieveTarget.OnRecieve( parse[1], this.gameObject , parse[2] )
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

		// 次の行へ
		animCnt ++;

	}
}
