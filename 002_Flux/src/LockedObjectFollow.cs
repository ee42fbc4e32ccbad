using UnityEngine;
using System;
using System.Collections.Generic;
#if UNITY_EDITOR
using UnityEditor;
#endif


public class LockedObjectFollow : MonoBehaviour 
{
	public enum LockMode
	{
		None, 
		Both, 
		OnlyY
	}
		
	public LockMode mode = LockMode.Both;
    
	public float minX = 960;
	public float maxX = 6000;
	public float minY = -2;
	public float maxY;
	
	public float verticalOffset = 3;
	public float verticalMultiplyer = .815f;

	public bool smoothFollow;
	public float smoothTightness = 1;
	public float smoothYTightness = 1;

    public bool followY;
    public float followYOffset;

    private List<Transform> followObjects = new List<Transform>();
    private List<Vitals> followVitals = new List<Vitals>();
    private Dictionary<Transform, bool> ignoredObjects = new Dictionary<Transform, bool>();
	public Transform[] startupFollowObjects;
	public bool startupFollowPlayers;
    public string[] collisionLayers;
    RaycastHit[] rayHits = new RaycastHit[6];
    int layerMask;

	float tightnessAnimationDuration;
	float tightnessAnimationTime;
	Vector3 lastFollowPos = Vector3.zero;
	float smoothedTargetY;
    
    void    Start()
	{
		if (startupFollowPlayers)
		{
			for(int i = 0;i < AIBlackboard.Instance.Players.Count;i++)
			{
				AddFollowObject(AIBlackboard.Instance.Players[i].transform);
			}
		}
		else
		{
			for(int i = 0;i < startupFollowObjects.Length;i++)
			{
				AddFollowObject(startupFollowObjects[i]);
			}
		}

        if (collisionLayers.Length > 0)
        {
            for(int i = 0; i < collisionLayers.Length;i++)
            {
                layerMask |= 1 << LayerMask.NameToLayer(collisionLayers[i]);
            }
        }
        else
        {
            layerMask |= 1 << LayerMask.NameToLayer("Default");
        }
    }
    
    void Update()
    {
        if(0 < followObjects.Count && LockMode.None != mode)
		{
            Vector3 adjustedFollowPos = lastFollowPos;
            
            if (null == LevelController.Instance || !LevelController.Instance.EveryoneReallyDead)
            {
                adjustedFollowPos = GetFollowPos();
            }
            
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
                smoothedTargetY =  Mathf.Lerp(smoothedTargetY, (verticalOffset + (followY ? adjustedFollowPos.y + followYOffset : 0)), Mathf.Clamp01(TimeUtils.deltaTime * smoothYTightness));
                pos.x = Mathf.Lerp(pos.x, adjustedFollowPos.x, Time.deltaTime * tightness);
                pos.y = Mathf.Lerp(pos.y, (adjustedFollowPos.y * verticalMultiplyer) + smoothedTargetY, Mathf.Clamp01(TimeUtils.deltaTime * tightness));
            }
            else
            {
                pos.x = adjustedFollowPos.x;
                pos.y = (adjustedFollowPos.y * verticalMultiplyer) + verticalOffset + (followY ? adjustedFollowPos.y + followYOffset : 0);
            }
            
            pos.x = Mathf.Clamp(pos.x, minX, maxX);
            pos.y = Mathf.Clamp(pos.y, minY, maxY);
            
            if (mode == LockMode.OnlyY)
            {
                pos.x = transform.localPosition.x;
            }
            
            transform.localPosition = pos;   
            lastFollowPos = adjustedFollowPos;
        }
    }
	
	public void	SnapToTargets()
	{
		if(0 < followObjects.Count)
		{

            Vector3 totalPos = GetFollowPos();
            Vector3 localPos = transform.localPosition;

            localPos.x = totalPos.x;
            localPos.y = (totalPos.y * verticalMultiplyer) + verticalOffset + (followY ? totalPos.y + followYOffset : 0);

            localPos.x = Mathf.Clamp(localPos.x, minX, maxX);
            localPos.y = Mathf.Clamp(localPos.y, minY, maxY);

            smoothedTargetY = verticalOffset + (followY ? totalPos.y + followYOffset : 0);
            if (mode == LockMode.OnlyY)
            {
                localPos.x = transform.localPosition.x;
            }

            transform.localPosition = localPos;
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

	public Vector3	FollowPos
	{
		get { return lastFollowPos; }
	}

	public List<Transform>	_FollowObjects
	{
		get { return followObjects; }
	}

	
	public  void    AddFollowObject(Transform t)
	{
        followObjects.Add(t);
        followVitals.Add(t.GetComponent<Vitals>());
    }
	
    public void RemoveFollowObject(Transform t)
    {
        int index = followObjects.IndexOf(t);
        if (index >= 0)
        {
            followObjects.RemoveAt(index);
            followVitals.RemoveAt(index);
        }
	}
	
    public  void    ClearFollowObjects()
    {
        followObjects.Clear();
        followVitals.Clear();
	}
    
    private Vector3 GetFollowPos()
    {
        Vector3 totalPos = Vector3.zero;
        int count = 0;
        for (int i = 0; i < followObjects.Count; i++)
        {
            if (followObjects[i].gameObject.activeSelf)
            {
                Vitals vi = followVitals[i];
                if (null == vi || vi.Lives > 0)
                {

                    totalPos.x += followObjects[i].position.x;
                    totalPos.y += followObjects[i].position.y;
                    if (followY)
                    {
                        int hits = Physics.RaycastNonAlloc(followObjects[i].position + Vector3.up, -Vector3.up, rayHits, 10f, layerMask);
                        
                        float max = float.MinValue;
                        bool hit = false;
                        for (int j = 0; j < hits; ++j)
                        {
                            if (rayHits[j].point.y > max)
                            {
                                bool bIgnore;
                                if (!ignoredObjects.TryGetValue(rayHits[j].transform, out bIgnore))
                                {
                                    bIgnore = rayHits[j].transform.GetComponent<IgnoreCamera>() != null;
                                    ignoredObjects[rayHits[j].transform] = bIgnore;
                                }
                                if (!bIgnore)
                                {
                                    max = rayHits[j].point.y;
                                    hit = true;
                                }
                            }
                        }
                        if (hit)
                        {
                            totalPos.y += max;
                        }
                    }

                    count++;
                }
            }
        }

        if (0 < count)
        {
            totalPos /= (float)count;
        }
        
        return totalPos;
    }

	void OnDrawGizmosSelected()
	{		
		Gizmos.color = Color.white;
		
		for(int i = 0;i < followObjects.Count;i++)
		{
			Gizmos.DrawSphere(followObjects[i].position, .5f);
		}
		
		Gizmos.DrawLine(this.transform.position, new Vector3(minX, this.transform.position.y, this.transform.position.z));
		Gizmos.DrawLine(this.transform.position, new Vector3(maxX, this.transform.position.y, this.transform.position.z));
	}
}
