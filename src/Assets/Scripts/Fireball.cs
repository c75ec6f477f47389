/*
 * Projectile created by ranged Enemy units and started with Fire; FixedUpdate then drives it at
 * constant speed, destroys it after LifeTime seconds, and each step damages and knocks back living
 * Enemies of the other side within Radius.
 */
using System.Collections.Generic;
using UnityEngine;

public class Fireball : MonoBehaviour
{
	public float Speed=8;
	public float LifeTime=3;
	public float Radius=1;
	public float Power=10;
	public float Damage=5;
	public bool Player;
	Rigidbody2D rigid;
	Vector2 direction;

	public void Fire(Vector2 from,Vector2 to,bool player)
	{
		SoundManager.PlayMagic(from);
		transform.position=from;
		rigid=GetComponent<Rigidbody2D>();
		direction=to.normalized;
		FireTime=Time.time;
		Player=player;
		float y=Mathf.LerpAngle(transform.eulerAngles.z,Mathf.Atan2(direction.y,direction.x)*Mathf.Rad2Deg,Time.deltaTime*8f);
		transform.eulerAngles=Vector3.forward*y;
	}

	float FireTime;
	private void FixedUpdate()
	{
		rigid.velocity=direction*Speed;
		if(Time.time-FireTime>LifeTime)
		{
			Destroy(gameObject);
		}
		Collider2D[] overlaps=Physics2D.OverlapCircleAll
		(
			transform.position,Radius
		);
		foreach(Collider2D o in overlaps)
		{
			Enemy e=o.GetComponent<Enemy>();
			if(e==null)
			{
				continue;
			}
			if(e.Player==Player)
			{
				continue;
			}
			if(!e.Alive)
			{
				continue;
			}
			// touched limits damage to once per unit, while the knockback below repeats every step
			// the unit stays inside.
			if(!touched.Contains(e))
			{
				touched.Add(e);
				e.GotDamage(Damage);
			}
			// Makes the body dynamic so the push velocity takes effect.
			e.rigid.isKinematic=false;
			e.velocity=e.rigid.velocity=(e.transform.position-transform.position).normalized*Power;
		}
		
	}
	List<Enemy> touched=new List<Enemy>();
}
