/*
 * Maps the Joy2 stick to a point up to 50 units from the camera Center; near-idle input marks the
 * cursor free.
 */
using UnityEngine;

public class CursorController : MonoBehaviour
{
	public bool IsFree;
	Joy2 joy;
	public Vector2 position;
	void Start()
	{
		joy=FindObjectOfType<Joy2>();
	}

	private void Update()
	{
		Vector2 velocity=joy.Direction;
		velocity=Vector2.ClampMagnitude(velocity,1);
		IsFree=velocity.sqrMagnitude<0.1f*0.1f;
		position=AutoCamera.Center+velocity*50f;
	}
}
