/*
 * Sets a static Instance on Awake; its ad and multiplayer entry points only write error-level log
 * messages.
 */
using UnityEngine;
using UnityEngine.UI;
public class Ads : MonoBehaviour
{
	public static Ads Instance;
	private float LastShow;
	public float AdPeriod = 100;

	void Awake()
	{
		LastShow=-AdPeriod;
		Instance=this;
	}
	public void ShowAds()
	{
		Debug.LogError("Ads ShowAds");
		Debug.LogException(new System.Exception("Ads ShowAds"));
	}

	public void Multiplayer()
	{
		Debug.LogError("Multiplayer begin");
	}

}
