/*
 * Keeps an orthographic camera on the player's group. One coroutine picks the first Enemy flagged
 * Player. Another averages the living members of that unit's group into the static Center and
 * turns the farthest member's distance into the static MaxDst. Update eases zoom, position and
 * rotation toward those values and copies the size to the UI camera.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AutoCamera : MonoBehaviour
{
	public Enemy target;
	public Vector3 camOffset;

	Camera cam;
	public Camera UICamera;
	public float MaxOrthographic = 10;
	public float orthographicSize = 4;
	public static float MaxDst=10;
	public static Vector2 Center=Vector2.zero;

	// Use this for initialization
	void Start()
	{
		cam=GetComponent<Camera>();
		StartCoroutine(findTarget());
		StartCoroutine(updateCam());
	}
	IEnumerator findTarget()
	{
		while(true)
		{
			// Searches again only after the target is destroyed.
			if(target==null)
			{
				Enemy[] enemys=FindObjectsOfType<Enemy>();
				foreach(Enemy e in enemys)
				{
					if(e.Player)
					{
						target=e;
						break;
					}
				}
			}
			yield return null;
		}
	}

	IEnumerator updateCam()
	{
		List<Enemy> enemys=new List<Enemy>();
		while(true)
		{
			if(target!=null)
			{
				enemys.Clear();
				Vector2 center=Vector2.zero;
				foreach(Enemy e in target.MyGroup)
				{
					if(e!=null && e.Alive)
					{
						enemys.Add(e);
						center+=e.rigid.position;
					}
				}
				Center=center/enemys.Count;
				float dst=0;
				foreach(Enemy e in enemys)
				{
					if(Vector2.Distance(Center,e.rigid.position)>dst)
					{
						dst=Vector2.Distance(Center,e.rigid.position);
					}
				}
				// Clamped between orthographicSize and MaxOrthographic; with the defaults a
				// farthest distance of 2.5 still gives size 4.
				MaxDst=Mathf.Clamp(dst,orthographicSize,MaxOrthographic);
			}
			yield return null;
		}
	}

	private void Update()
	{
		cam.orthographicSize=Mathf.Lerp(cam.orthographicSize,MaxDst,Time.deltaTime);
		UICamera.orthographicSize=cam.orthographicSize;
		transform.position=Vector3.Lerp(transform.position,(Vector3)Center+camOffset,Time.deltaTime*4f);
		transform.rotation=Quaternion.Lerp(transform.rotation,Quaternion.LookRotation((Vector3)Center-transform.position),Time.deltaTime*4f);
	}
}
