/*
 * Drifts a UI element in a random direction at a random speed, then fades it out, puts it back
 * where it started and fades it in with newly rolled settings. The fade-out's completion handler
 * rolls each new cycle.
 */
using UnityEngine;
using UnityEngine.UI;

public class CloudAnimator : MonoBehaviour
{
	public CanvasGroup canvasGroup;
	
	public float minTime;
	
	public float maxTime;
	
	public float minSpeed;
	
	public float maxSpeed;
	
	public float minAngle;
	
	public float maxAngle;
	
	public float fadeTime;

	float speed;
	
	float time;

	Vector3 startPosition;

	Vector3 angle;
	
	float currTime;
	
	void Start()
	{
		startPosition = transform.localPosition;
		GenerateSettings();
	}
	
	void GenerateSettings()
	{
		currTime = 0.0f;
		time = Random.Range(minTime, maxTime);
		float theta = Random.Range(minAngle, maxAngle) * Mathf.Deg2Rad;
		// The angle is rolled in degrees and turned into a unit direction in the XY plane, e.g. 90
		// gives straight up.
		angle = Vector3.Normalize(new Vector3(Mathf.Cos(theta), Mathf.Sin(theta)));
		speed = Random.Range(minSpeed, maxSpeed);
	}
	
	void Update ()
	{
		currTime += Time.deltaTime;
		
		Vector3 currPosition = transform.localPosition;
		currPosition += angle * Time.deltaTime * speed;
		transform.localPosition = currPosition;
		
		// With time 10 and fadeTime 2 the fade-out starts at 8 seconds, and the cloud keeps moving
		// while it fades.
		if(currTime > time - fadeTime)
		{
			currTime = 0.0f;
			
			LeanTween.value(gameObject, (float val) => 
			{
				canvasGroup.alpha = val;
			}, 1.0f, 0.0f, fadeTime).setIgnoreTimeScale(true).setOnComplete(() => 
		    {
				transform.localPosition = startPosition;
				GenerateSettings();
				
				LeanTween.value(gameObject, (float val) => 
				{
					canvasGroup.alpha = val;
				}, 0.0f, 1.0f, fadeTime).setIgnoreTimeScale(true);
			});
		}
	}
}
