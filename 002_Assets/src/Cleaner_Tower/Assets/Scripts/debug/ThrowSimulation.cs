/*
 * Flies the Projectile transform in a ballistic arc from this object toward Target. The flight
 * starts when isSim is set, for example from the Inspector. A coroutine moves the projectile frame
 * by frame until the computed flight time has passed.
 */
using System.Collections;
using UnityEngine;

public class ThrowSimulation : MonoBehaviour
{
	public Transform Target;
	public bool isSim;
	public Transform Projectile;
	private Transform myTransform;
	public float firingAngle = 45.0f;
	public float gravity = 9.8f;
	public float scale = 100.0f;

	void Awake ()
	{
		myTransform = transform;
	}

	void Start ()
	{
	}

	void Update()
	{
		if (isSim) {
			// isSim resets at once, so each time it is set starts exactly one flight.
			isSim = false;
			StartCoroutine (SimulateProjectile ());
		}
	}

	IEnumerator SimulateProjectile()
	{
		Projectile.localPosition = myTransform.localPosition + new Vector3 (0, 0, 0);

		float target_Distance = Vector3.Distance (Projectile.localPosition, Target.localPosition);

		// The range formula R = v²·sin(2θ)/g is rearranged to give v², not v, so the next lines
		// take its square root. With distance 9.8, an angle of 45 and g 9.8, v² = 96.04, v = 9.8
		// and Vx = Vy ≈ 6.93. firingAngle must stay strictly between 0 and 90 so that the sine
		// here is not zero.
		float projectile_Velocity = target_Distance / (Mathf.Sin (2 * firingAngle * Mathf.Deg2Rad) / gravity);

		float Vx = Mathf.Sqrt (projectile_Velocity) * Mathf.Cos (firingAngle * Mathf.Deg2Rad);
		float Vy = Mathf.Sqrt (projectile_Velocity) * Mathf.Sin (firingAngle * Mathf.Deg2Rad);

		float flightDuration = target_Distance / Vx;

		float elapse_time = 0;

		while (elapse_time < flightDuration) {
			// The y step uses the vertical speed at the current elapsed time, so height rises and
			// then falls while x moves at a constant Vx.
			Projectile.localPosition += new Vector3 (Vx * Time.deltaTime, (Vy - (gravity * elapse_time)) * Time.deltaTime, 0);

			elapse_time += Time.deltaTime;
			yield return null;
		}
	}

}
