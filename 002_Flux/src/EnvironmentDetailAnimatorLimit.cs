using UnityEngine;

///this script limits the sprite animator update rate for an object depending on the global detail gameoption
public class EnvironmentDetailAnimatorLimit : MonoBehaviour 
{
    public tk2dSpriteAnimator animator;
    
    /// <summary>
    /// Seconds between animator updates per detail level; a value of -1 on high lets the animator
    /// update each frame.
    /// </summary>
    public float lowUpdateRate = 0.066666666666666666666666666666667f;
    public float mediumUpdateRate = 0.033333333333333333333333333333333f;
    public float highUpdateRate = -1f;
    
	// Use this for initialization
	void Awake () 
    {
        if(animator==null)
        {
            animator=GetComponent<tk2dSpriteAnimator>();
        }
	}
	
	// Update is called once per frame
	void Update () 
    {
        if(animator!=null)
        {
            // Reapplied every frame so a change to the detail option takes effect without
            // reloading.
            if(GlobalVariables.environmentDetail==GameOption.Low)
            {
                animator.limitedUpdateTime=lowUpdateRate;
            }
            else if(GlobalVariables.environmentDetail==GameOption.Medium)
            {
                animator.limitedUpdateTime=mediumUpdateRate;
            }
            else
            {
                animator.limitedUpdateTime=highUpdateRate;
            }
        }
	}
}
