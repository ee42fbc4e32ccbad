using UnityEngine;

///this script limits the spine animator update rate for an object depending on the global detail gameoption
public class EnvironmentDetailSpineLimit : MonoBehaviour 
{
    public SkeletonAnimation skeletonAnimation;
    private Transform myTransform;

    public float lowUpdateRate = 0.033333333333333333333333333333333f;
    public float mediumUpdateRate = 0.016666666666666666666666666666667f;
    public float highUpdateRate = -1f;
    
	// Use this for initialization
	void Awake () 
    {
        myTransform = transform;
        if (skeletonAnimation==null)
        {
            skeletonAnimation=GetComponent<SkeletonAnimation>();
        }
	}
	
	// Update is called once per frame
	void Update () 
    {
        // Far off-screen objects drop to five updates per second; near or on-screen ones are
        // restored to per-frame first, then throttled by frame time and detail.
        if (skeletonAnimation != null && skeletonAnimation != null)
        {
            // If we've switched to a lower framerate, and we're far away from the camera, switch to a long lock to save CPU
            if (skeletonAnimation.limitedUpdateTime <= 0 && CameraSystem.Instance.InsideCameraBounds(myTransform, -3.5f) == false)
            {
                skeletonAnimation.limitedUpdateTime = 0.2f;
            }
            else if (CameraSystem.Instance.InsideCameraBounds(myTransform, -2f))
            {
                if (skeletonAnimation.limitedUpdateTime > 0)
                {
                    skeletonAnimation.limitedUpdateTime = -1f;
                }
                
                //if framerate is suffering, adapt update based on visibility
                if (LevelController.Instance != null)
                {
                    // Frame time is capped at 0.1, so the 0.2 upper bounds below always hold.
                    float t = Mathf.Min(0.1f, LevelController.Instance.AverageFrameTime);
                    if (t > 0.04f && t < 0.2f)
                    {
                        // Spends about five frames per second of slack, e.g. t=0.05 (20 fps) gives
                        // 1/(20-5) ≈ 0.067 s between updates.
                        float desiredUpdateRate = Mathf.Min(0.1f, 1.0f/(1.0f/t - 5.0f));
                        if (skeletonAnimation.limitedUpdateTime < desiredUpdateRate)
                        {
                            skeletonAnimation.limitedUpdateTime = desiredUpdateRate;
                        }
                    }
                    else if (t > 1.0f/28.0f && t < 0.2f)
                    {
                        float desiredUpdateRate = Mathf.Min(0.04f, 1.0f/(1.0f/t - 2.0f));
                        if (skeletonAnimation.limitedUpdateTime < desiredUpdateRate)
                        {
                            skeletonAnimation.limitedUpdateTime = desiredUpdateRate;
                        }
                    }
                }


                // Set the update rate based on the graphics settings
                float updateRate = -1;
                if (GlobalVariables.environmentDetail == GameOption.Low)
                {
                    updateRate = lowUpdateRate;
                }
                else if (GlobalVariables.environmentDetail == GameOption.Medium)
                {
                    updateRate = mediumUpdateRate;
                }
                else
                {
                    updateRate = highUpdateRate;
                }

                // Rates only ever get slower here; a faster detail setting never overrides a
                // frame-time throttle.
                if (updateRate > 0 && updateRate > skeletonAnimation.limitedUpdateTime)
                {
                    // If the update rate is lower, then update the rate
                    skeletonAnimation.limitedUpdateTime = updateRate;
                }
            }
        }
	}
}
