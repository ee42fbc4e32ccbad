/*
 * Loops forever from Start, playing a thunder sound and then the Lightning Flash animation at
 * random intervals.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using WellFired;
using System.Collections;

public class MainMenuLightningFlash : MonoBehaviour
{
	public float minTimeBetweenFlash = 5.0f;

	public float maxTimeBetweenFlash = 15.0f;

	public float thunderDelay = 1.2f;

	void Start () 
	{
		StartCoroutine(RunAnimation());
	}

	IEnumerator RunAnimation()
	{
		while(true)
		{
			// Wait for a while
			float timeToWait = Random.Range(minTimeBetweenFlash, maxTimeBetweenFlash);
			Debug.Log("Waiting: " + timeToWait);
			// Thunder plays thunderDelay seconds before the flash, so with the defaults and a roll
			// of 10 it sounds at 8.8 seconds and the flash starts at 10.
			yield return new WaitForSeconds(timeToWait - thunderDelay);
			
			// Play the thunder
			MasterAudio.PlaySound("ThunderClap3");

			// Wait for the thunder to fade in
			yield return new WaitForSeconds(thunderDelay);

			// Play the lightning animation
			Debug.Log("Playing the animation");
			GetComponent<Animation>().Play("Lightning Flash", PlayMode.StopSameLayer);
			while(GetComponent<Animation>().IsPlaying("Lightning Flash")) yield return null;
			Debug.Log("Done playing the animation");
		}
	}
}
