/*
 * Moves a coin effect in two phases each time it is enabled: for two seconds it flies from a
 * random upward push under gravity, then it homes in on GoalPos with rising speed and deactivates
 * once within goalDis.
 */
using UnityEngine;

using UnityEngine.UI;
using VelriNex;

public class EffectGold : MonoBehaviour {

	public Vector3 firstForce;
	private float destroyTime = 4.0f;
	public Vector2 GoalPos = new Vector2(0.0f, 0.0f);
	public float goalDis = 0.0f;

	private float gravity = -1.3f;
	private float timer = 0.0f;
	public float rot = 0.0f;
	private float speed = 0.0f;
	private float destroyTimer = 0.0f;

	void OnEnable()
	{
		this.timer = 2.0f;
		this.speed = 0.0f;
		this.transform.localPosition = new Vector3(0, 0 ,-5);
		this.firstForce = new Vector3(Random.Range(-5.0f, 5.0f),Random.Range(5.0f, 20.0f),0.0f);
		this.rot = Mathf.Atan2( GoalPos.y, GoalPos.x );
	}

	void Update()
	{
		if(this.timer <= 0.0f){

			if(this.destroyTimer > 0.0f){
				this.destroyTimer -= Time.deltaTime;
				if(this.destroyTimer <= 0.0f){
					this.gameObject.SetActive(false);
				}				
			}else{
				// The homing phase also deactivates the object after destroyTime seconds if it
				// never reaches the goal.
				this.destroyTimer = this.destroyTime;
			}
			
			Vector3 pos = this.transform.localPosition;

			// 距離が特定のもだったら終わる
			
			if( Vector2.Distance( new Vector2(pos.x, pos.y), GoalPos ) <= this.goalDis){	
				this.gameObject.SetActive(false);
				return;
			}

			pos = pos + new Vector3(this.speed * Mathf.Cos( this.rot), this.speed * Mathf.Sin(this.rot), 0 );
			// Heading is recomputed toward GoalPos every frame while speed grows by 0.9, so the
			// path curves in and accelerates.
			this.rot = Mathf.Atan2( GoalPos.y - pos.y, GoalPos.x - pos.x);
			this.speed = this.speed + 0.9f;
			this.transform.localPosition = pos;

		}else{
			timer -= Time.deltaTime;
			// 重力
			Vector3 pos = this.transform.localPosition;
			// Below y = -80 the vertical velocity flips and keeps 80 percent, and the horizontal
			// halves, giving a bounce.
			if(pos.y < -80){
				this.firstForce.x =  this.firstForce.x*0.5f;
				this.firstForce.y = -this.firstForce.y*0.8f;
			}else{
				this.firstForce.y += gravity;
			}

			pos = pos + this.firstForce;

			this.transform.localPosition = pos;
		}
	}
}
