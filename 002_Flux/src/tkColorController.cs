/*
 * Animates a tk2dSprite's color by evaluating one AnimationCurve per channel, each at its own time
 * cursor. Every frame each cursor advances by a signed rate times world-scaled delta time, or
 * plain deltaTime outside play mode. The color is written at most about 30 times a second, and the
 * component also runs in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class tkColorController : MonoBehaviour
{
	public AnimationCurve redChannel = null;
	public AnimationCurve blueChannel = null;
	public AnimationCurve greenChannel = null;
	public AnimationCurve alphaChannel = null;
	
	public float speed = 1.0f;
	
	public tk2dSprite sprite = null;
	
	float rt = 0.0f;
	float gt = 0.0f;
	float bt = 0.0f;
	float at = 0.0f;
	float rr = 1.0f;
	float gr = 1.0f;
	float br = 1.0f;
	float ar = 1.0f;
	float updateTime = 0.0f;
	
	// Use this for initialization
	void Start ()
	{
		if(sprite == null)
			sprite = (tk2dSprite)GetComponent<tk2dSprite>();
		
		rr = speed;
		gr = speed;
		br = speed;
		ar = speed;
	}
	
	// Update is called once per frame
	void Update ()
	{
		float awakeTime = Application.isPlaying == true ? TimeUtils.GetDeltaTime(TimeScaleType.World) : Time.deltaTime;
		
		updateTime += Time.deltaTime;
		
		// Keeps each rate's direction, which a ping-pong bounce may have flipped, while picking up
		// any change to speed.
		rr = Mathf.Sign(rr) * speed;
		gr = Mathf.Sign(gr) * speed;
		br = Mathf.Sign(br) * speed;
		ar = Mathf.Sign(ar) * speed;
		
		rt += awakeTime * rr;
		gt += awakeTime * gr;
		bt += awakeTime * br;
		at += awakeTime * ar;
		
		// The throttle counts Time.deltaTime, while the cursors use awakeTime.
		if(updateTime >= 0.033333f)
		{
			updateTime = 0.0f;
			
			Color newColor = Color.black;
			newColor.r = (float)redChannel.Evaluate(rt);
			newColor.g = (float)greenChannel.Evaluate(gt);
			newColor.b = (float)blueChannel.Evaluate(bt);
			newColor.a = (float)alphaChannel.Evaluate(at);
			
			// Check if we need to bounce or invert t
			if((redChannel.length > 0 && rr > 0.0f && rt > redChannel.keys[redChannel.length-1].time) ||
				(rr < 0.0f && rt <= redChannel.keys[0].time))
			{
				// Going forward past the last key uses postWrapMode, and going back to the first
				// key uses preWrapMode. PingPong reverses the rate; Loop jumps rt to the opposite
				// end.
				WrapMode wrapMode = rr > 0.0f ? redChannel.postWrapMode : redChannel.preWrapMode;
				
				if(wrapMode == WrapMode.PingPong)
					rr = -rr;
				else if(wrapMode == WrapMode.Loop)
					rt = rr > 0.0f ? redChannel.keys[0].time : redChannel.keys[redChannel.length-1].time;
			}
			
			sprite.color = newColor;
		}
	}
}
