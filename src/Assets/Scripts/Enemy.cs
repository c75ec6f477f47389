/*
 * Unit logic for both the player's army and opposing groups, where the Player flag sets layer and
 * colour and chooses between cursor steering and flocking within MyGroup. EnemyUpdate and
 * GraphUpdate are per-frame steps for an outside caller and rely on Start having cached the
 * physics, animation and mesh parts. A fallen non-player stays as a frozen corpse, and when its
 * whole group is down CheckLast merges it into the player's list and raises everyone.
 */
using System.Collections.Generic;
using UnityEngine;

public class Enemy : MonoBehaviour
{
	public AttackTypeEnum AttackType;
	public float Health = 9;
	public float Attack = 3;
	public float CastRate = 1.5f;
	public float AttackRange = 1.5f;
	public float AttackSpeed = 6;
	public float Speed = 1;

	Color RedColor=Color.red;
	Color MyColor=Color.white;
	Color EnemyColor=new Color(0.5f,0.5f,1);

	public float AnimationSpeed = 6;

	public int EnemyLayer=8;
	public int PlayerLayer=9;
	public int EnemyPower=1;

	/// <summary>
	/// CheckLast hands one list object to every member it merges, so those units share it.
	/// </summary>
	[System.NonSerialized]
	public List<Enemy> MyGroup;

	public bool Alive=false;
	public bool Player=false;
	[System.NonSerialized]
	public CursorController playerCursor;
	public GameObject Helmet;
	[System.NonSerialized]
	public Rigidbody2D rigid;
	CircleCollider2D collider;
	public Renderer render;

	Transform meshTransform;
	public bool Invert=false;
	Quaternion startRotation;
	public float LastAttack;
	List<Enemy> targets=new List<Enemy>();
	Vector2 lookAt=Vector2.zero;
	public float MaxHeatlth;

	Animation anim;
	public float radius;
	public LineRenderer healthLine;

	/// <summary>
	/// Attack clip time from the previous update, used to spot the frame the clip crosses its
	/// midpoint.
	/// </summary>
	float AnimPos;
	float separationDistance=5;
	public GameObject Fireball;
	const int MaxParty=70;
	public bool InWar;
	Enemy target;
	Vector2 cohesion;
	Vector2 separation;
	int separationCount;
	Vector2 alignment;
	Vector2 position;
	Vector2 boidPosition;
	public Vector2 velocity;
	int BoidCount;
	bool SkipFrame=false;
	// Use this for initialization
	void Start()
	{
		MaxHeatlth=Health;
		rigid=GetComponent<Rigidbody2D>();
		collider=GetComponent<CircleCollider2D>();
		anim=GetComponentInChildren<Animation>();
		radius=collider.radius;
		playerCursor=FindObjectOfType<CursorController>();
		Alive=true;
		meshTransform=GetComponentInChildren<RotatingBody>().transform;
		startRotation=meshTransform.localRotation;

		healthLine.positionCount=2;
		healthLine.startWidth=healthLine.endWidth=0.15f;
		healthLine.useWorldSpace=true;
	}

	void AttackEnemy(Enemy target)
	{
		anim["Attack"].speed=AttackSpeed;
		anim.CrossFade("Attack");
		// Damage lands once per swing: only when the clip time has passed half its length while
		// the previous time was still below it. Example: length 1, previous 0.45, now 0.55 hits;
		// the next frame at 0.65 does not.
		if(anim["Attack"].time>anim["Attack"].length/2  && AnimPos<anim["Attack"].length/2)
		{
			SoundManager.PlayAttack(position);
			target.GotDamage(Attack);
		}
		AnimPos=anim["Attack"].time;
	}

	void AttackAllEnemy(List<Enemy> targets)
	{
		anim["Attack"].speed=AttackSpeed;
		anim.CrossFade("Attack");
		if(anim["Attack"].time>anim["Attack"].length/2  && AnimPos<anim["Attack"].length/2)
		{
			// Same midpoint test as AttackEnemy; each target is hit and shoved 2 units straight
			// away from this unit.
			foreach(var target in targets)
			{
				target.GotDamage(Attack);
				SoundManager.PlayAoEAttack(position);
				target.rigid.position+=(target.rigid.position-rigid.position).normalized*2;
			}
		}
		AnimPos=anim["Attack"].time;
	}

	public void GotDamage(float dmg)
	{
		Health-=dmg;
		if(render!=null)
		{
			render.material.color=RedColor;
		}
		if(Health<=0)
		{
			Die();
		}
	}


	public void Necromance()
	{
		// Player units return here, so raising one again changes nothing; otherwise it restores
		// health, switches sides and undoes what Die turned off.
		if(Player)
		{
			return;
		}
		Health=MaxHeatlth;
		SetPlayer(true);
		Alive=true;
		transform.position=new Vector3(rigid.position.x,rigid.position.y,0);
		collider.enabled=true;
		rigid.bodyType=RigidbodyType2D.Dynamic;
		render.enabled=true;
		rigid.constraints=RigidbodyConstraints2D.FreezeRotation;
		Destroy(Helmet);
		GroupCreator.CurrentScore+=EnemyPower;
		EffectManager.Inst.SpawnNecroEffect(position);
	}

	public void SetPlayer(bool Pl)
	{
		Player=Pl;
		render.material.color=Player?MyColor:EnemyColor;
		gameObject.layer=Player?PlayerLayer:EnemyLayer;
	}

	void Die()
	{
		SoundManager.PlayDie(position);
		// Player units are destroyed outright; others stay as hidden, frozen corpses with a
		// dropped helmet so they can be raised later.
		if(Player)
		{
			EffectManager.Inst.SpawnDieEffect(position);
			Destroy(gameObject);

		}
		else
		{
			Alive=false;
			collider.enabled=false;
			rigid.velocity=Vector2.zero;
			rigid.bodyType=RigidbodyType2D.Kinematic;
			rigid.constraints=RigidbodyConstraints2D.FreezeAll;
			render.material.color=EnemyColor;
			velocity=Vector2.zero;
			DropHelmet();
			CheckLast();
		}
	}

	void LaunchFireball(Vector2 to)
	{
		GameObject go=Instantiate(Fireball);
		Fireball fireball=go.GetComponent<Fireball>();
		fireball.Fire(rigid.position,to,Player);
	}

	void DropHelmet()
	{
		Vector3 pos=(Vector3)rigid.position+radius*(Vector3)Random.insideUnitCircle*0.75f;
		pos.z=0;
		Vector3 rot=new Vector3(180,Random.Range(-30f,30f),Random.Range(0f,360f));
		render.enabled=false;
		Helmet.SetActive(true);
		Helmet.transform.position=pos;
		Helmet.transform.eulerAngles=rot;
	}

	void CheckLast()
	{
		// Returns while any member of this group is alive.
		foreach(Enemy e in MyGroup)
		{
			if(e.Alive)
			{
				return;
			}
		}
		// Takes the first player unit's group list, drops destroyed entries, appends this group
		// and gives every member the combined list before raising each.
		List<Enemy> enemy=new List<Enemy>();
		Enemy[] enemys=FindObjectsOfType<Enemy>();
		foreach(Enemy e in enemys)
		{
			if(e.Player)
			{
				enemy.AddRange(e.MyGroup);
				break;
			}
		}
		enemy=RemoveNull(enemy);
		enemy.AddRange(MyGroup);
		enemy=RemoveNull(enemy);
		foreach(Enemy e in enemy)
		{
			e.MyGroup=enemy;
			e.Necromance();
		}
		SoundManager.PlayRise(position);
	}

	void DestroyMore(List<Enemy> enemys,int Count)
	{
		if(enemys.Count<=Count)
		{
			return;
		}
		// Sorts by MaxHeatlth ascending, keeps the first Count units with health raised to at
		// least a quarter of max (max 9, health 1 becomes 2.25) and destroys the rest.
		enemys.Sort((Enemy e1,Enemy e2)=>(Mathf.RoundToInt(e1.MaxHeatlth-e2.MaxHeatlth)));
		for(int i=0;i<Count;i++)
		{
			enemys[i].Health=enemys[i].Health<enemys[i].MaxHeatlth*0.25f?enemys[i].MaxHeatlth*0.25f:enemys[i].Health;
		}
		for(int i=Count;i<enemys.Count;i++)
		{
			Destroy(enemys[i].gameObject);
		}
		
	}

	List<Enemy> RemoveNull(List<Enemy> enemys)
	{
		List<Enemy> newEnemy=new List<Enemy>();
		foreach(Enemy e in enemys)
		{
			if(e!=null)
			{
				newEnemy.Add(e);
			}
		}
		return newEnemy;
	}

	public void EnemyUpdate()
	{
		// Player units steer toward the cursor, or when it is free toward a foe within 5 units or
		// one a group member fights; any foe in AttackRange then triggers an attack.
		position=rigid.position;
		if(Player)
		{
			// Example: cursor 20 units away with Speed 1 gives 2, times 1.2 is 2.4, clamped to 1.2
			// below.
			velocity=(playerCursor.position-position)/10*Speed;
			velocity*=1.2f;
			if(playerCursor.IsFree)
			{
				target=FindTarget(5);
				if(target==null)
				{
					target=CheckInWar();

				}
				if(target!=null)
				{
					velocity=(target.position-position)*10;
				}
			}
			velocity=Vector2.ClampMagnitude(velocity,Speed*1.2f);
		}

		if(AttackType==AttackTypeEnum.AoE)
		{
			targets=FindAllTargets();
			target=FindTarget(0);
		}
		else
		{
			target=FindTarget(0);
		}
		// Only AoE units refill targets, so for other types it stays empty and InWar depends on
		// target alone.
		InWar=target!=null || targets.Count>0;
		if(InWar)
		{
			if(AttackType==AttackTypeEnum.Melee)
			{
				AttackEnemy(target);
			}
			else 
			if(AttackType==AttackTypeEnum.AoE)
			{
				AttackAllEnemy(targets);
			}
			if(!Player)
			{
				if(AttackType==AttackTypeEnum.Melee)
				{
					velocity=Vector2.ClampMagnitude(target.position-position,Speed);
				}
				else 
				if(AttackType==AttackTypeEnum.AoE)
				{
					velocity=Vector2.ClampMagnitude(FindPlayerCenter(targets)-position,Speed);
				}
				lookAt=velocity;
				if(AttackType==AttackTypeEnum.Range)
				{
					velocity*=-1;
				}
				rigid.bodyType=RigidbodyType2D.Kinematic;
				
			}
		}
		else
		{
			if(!Player)
			{
				BoidsUpdate();
				rigid.bodyType=RigidbodyType2D.Dynamic;
			}

			// Below about a third of Speed counts as standing: squared speed under Speed²/10 means
			// speed under roughly 0.32 × Speed.
			if(velocity.sqrMagnitude<(Speed*Speed)/10)
			{
				anim.CrossFade("Stay");
			}
			else
			{
				anim["Walk"].speed=AnimationSpeed;
				anim.CrossFade("Walk");
			}
			// MaxValue fails the midpoint test on the first attacking frame, so that frame deals
			// no damage.
			AnimPos=float.MaxValue;
			lookAt=velocity;
		}
		if(AttackType==AttackTypeEnum.Range)
		{
			// Ranged units fire at the living centre of the group their side is fighting, even
			// with no foe in AttackRange, at most once per CastRate seconds.
			Enemy warringEnemy=CheckInWar();
			if(warringEnemy!=null && warringEnemy.Player!=Player)
			{
				Vector2 enemyPosition=FindPlayerCenter(warringEnemy.MyGroup);
				if(enemyPosition!=Vector2.zero)
				{
					lookAt=(enemyPosition-position);
					if(Time.time-LastAttack>CastRate)
					{
						LastAttack=Time.time;
						LaunchFireball(lookAt);
					}
				}
			}
		}
		// Each call keeps 90% of the physical velocity and adds 10% of the desired one.
		rigid.velocity=rigid.velocity*0.9f+velocity*0.1f;
	}

	Enemy CheckInWar()
	{
		foreach(Enemy e in MyGroup)
		{
			if(e==null || !e.Alive)
			{
				continue;
			}
			if(e.InWar)
			{
				return e.target;
			}
		}
		return null;
	}

	Vector2 FindPlayerCenter(List<Enemy> group)
	{
		int count=0;
		Vector2 center=Vector2.zero;
		foreach(Enemy e in group)
		{
			if(e==null || !e.Alive)
			{
				continue;
			}
			center+=e.position;
			count++;
		}
		if(count==0)
		{
			return Vector2.zero;
		}
		return center/count;
	}

	Enemy FindTarget(float range=0)
	{
		// Ranges under 0.1, such as the default 0, fall back to AttackRange; the nearest
		// other-side Enemy whose collider overlaps the circle wins.
		if(range<0.1f)
		{
			range=AttackRange;
		}
		Collider2D[] overlaps=Physics2D.OverlapCircleAll(rigid.position,range);
		Enemy enemy=null;
		float minDst=float.MaxValue;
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
			if(Vector2.Distance(rigid.position,e.rigid.position)<minDst)
			{
				minDst=Vector2.Distance(rigid.position,e.rigid.position);
				enemy=e;
			}
		}
		return enemy;
	}

	List<Enemy> FindAllTargets()
	{
		List<Enemy> enemy=new List<Enemy>();
		Collider2D[] overlaps=Physics2D.OverlapCircleAll(rigid.position,AttackRange);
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
			enemy.Add(e);
		}
		return enemy;
	}

	public void GraphUpdate()
	{
		// Turns the mesh toward lookAt, mirrored when Invert, and fades any damage red back to the
		// side colour.
		meshTransform.localRotation=Quaternion.Lerp(meshTransform.localRotation,startRotation*Quaternion.Euler(Vector3.up*Mathf.Atan2(-lookAt.y*(Invert?-1:1),lookAt.x*(Invert?-1:1))*Mathf.Rad2Deg),Time.deltaTime*4f);
		render.material.color=Color.Lerp(render.material.color,Player?MyColor:EnemyColor,Time.deltaTime*4);

		healthLine.enabled=HealthWatcher.ShowHealth && Player;
		if(healthLine.enabled)
		{
			Vector3 leftPoint=healthLine.transform.position-Vector3.right*radius;
			// The bar starts one radius left and spans the diameter at full health; radius 0.5 at
			// half health gives length 0.5.
			Vector3 rightPoint=leftPoint+Vector3.right*Health/MaxHeatlth*radius*2f;
			healthLine.SetPosition(0,leftPoint);
			healthLine.SetPosition(1,rightPoint);
			Color healthColor=Color.Lerp(Color.red,Color.green,Health/MaxHeatlth);
			healthColor.a=0.7f;
			healthLine.endColor=healthLine.startColor=healthColor;
		}
	}

	void BoidsUpdate()
	{
		// A collision push skips one call so its velocity survives; otherwise velocity is rebuilt
		// from cohesion to the group average, inverse-square separation from close living members
		// and alignment, weighted 1, 12 and 2.5.
		if(SkipFrame)
		{
			SkipFrame=false;
			return;
		}
		velocity=Vector2.zero;
		cohesion=Vector2.zero;
		separation=Vector2.zero;
		separationCount=0;
		alignment=Vector2.zero;
		BoidCount=0;
		foreach(Enemy e in MyGroup)
		{
			if(e==null || e==this)
			{
				continue;
			}
			boidPosition=e.rigid.position;
			cohesion+=boidPosition;
			alignment+=e.velocity;
			Vector2 boidsOffset=position-boidPosition;
			separationDistance=(radius+e.radius)*1.2f;
			// Spacing is 1.2 times the summed radii, compared squared.
			separationDistance*=separationDistance;
			if(e.Alive && boidsOffset.sqrMagnitude<separationDistance)
			{
				separation+=boidsOffset/boidsOffset.sqrMagnitude;
				separationCount++;
			}
			BoidCount++;
		}
		if(BoidCount==0)
		{
			return;
		}
		cohesion/=BoidCount;
		cohesion-=position;
		cohesion=Vector2.ClampMagnitude(cohesion,Speed);
		if(separationCount>0)
		{
			separation/=separationCount;
			separation=Vector2.ClampMagnitude(separation,Speed);
		}
		alignment/=BoidCount;
		alignment=Vector2.ClampMagnitude(alignment,Speed);
		velocity+=cohesion+separation*12+alignment*2.5f;
		velocity=Vector2.ClampMagnitude(velocity,Speed);
	}
	void OnCollisionStay2D(Collision2D coll)
	{
		Enemy e=coll.transform.GetComponent<Enemy>();

		// A non-Enemy, or a non-player unit outside its own group, pushes this unit away from the
		// first contact point.
		if(e==null || !e.Player && !MyGroup.Contains(e))
		{
			SkipFrame=true;
			velocity=Vector2.ClampMagnitude((rigid.position-coll.contacts[0].point)*10f,Speed);
		}
	}

}
