/*
 * Static access point that spawns the death and necromancy effect prefabs at a 2D position, one
 * unit forward on z.
 */
using UnityEngine;

public class EffectManager : MonoBehaviour
{
	public static EffectManager Inst;
	public GameObject DieEffect;
	public GameObject NecroEffect;
	
	// Use this for initialization
	void Awake()
	{
		Inst=this;
	}

	public void SpawnDieEffect(Vector2 position)
	{
		GameObject go=Instantiate(DieEffect);
		go.transform.position=(Vector3)position+Vector3.forward;
	}

	public void SpawnNecroEffect(Vector2 position)
	{
		GameObject go=Instantiate(NecroEffect);
		go.transform.position=(Vector3)position+Vector3.forward;
	}
}
