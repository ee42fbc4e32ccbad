using UnityEngine;
using System.Collections.Generic;
#if UNITY_EDITOR
using UnityEditor;
#endif


public class SmoothObjectFollow : MonoBehaviour 
{
	public enum LockMode
	{
		None, Both
	}
	
	public LockMode mode = LockMode.Both;
	[HideInInspector]
	public List<Transform> followObjects = new List<Transform>();
	public Transform[] startupFollowObjects;
	
	public float followOffset = 3;
	public float followMultiplyer = .815f;
	
	public float smoothTightness = 1;
	public bool smoothFollow;

    public bool followY;
    public float followYOffset;

	float	tightnessAnimationDuration;
	float	tightnessAnimationTime;
	
	void    Awake()
	{
		for(int i = 0;i < startupFollowObjects.Length;i++)
		{
			followObjects.Add(startupFollowObjects[i]);
		}		
    }
    
    void Update()
	{
        if(0 < followObjects.Count && LockMode.None != mode)
		{
			// Find average of all followObjects
			Vector3 totalPos = Vector3.zero;
			int count = 0;
			
			for(int i = 0;i < followObjects.Count;i++)
			{
				if (followObjects[i].gameObject.activeSelf)
				{
					Vitals vi = followObjects[i].GetComponent<Vitals>();
					if (null == vi || vi.Lives > 0)
					{
						totalPos.x += followObjects[i].position.x;
						totalPos.z += followObjects[i].position.z;
						count++;
					}
				}
			}
			
			if(0 < count)
			{
				totalPos /= (float)count;
				Vector3 pos = transform.localPosition;
				
				if (smoothFollow)
				{
					float tightness = smoothTightness;
					if (tightnessAnimationDuration > 0)
					{
						tightness = Mathf.Lerp(0, smoothTightness, tightnessAnimationTime / tightnessAnimationDuration);
						tightnessAnimationTime += TimeUtils.deltaTime;
						if (tightnessAnimationTime > tightnessAnimationDuration)
							tightnessAnimationDuration = 0;
					}
					pos.x = Mathf.Lerp(pos.x, (totalPos.x + followOffset) * followMultiplyer, Time.deltaTime * tightness);
				}
				else
				{
					pos.x = (totalPos.x + followOffset) * followMultiplyer;
				}
				
				transform.localPosition = pos;
			}
		}
    }
	
	public void	AnimateTightness(float duration)
	{
		tightnessAnimationDuration = duration;
		tightnessAnimationTime = 0;
	}
	
	public void	ClearTightnessAnimation()
	{
		tightnessAnimationDuration = 0;
	}
}
