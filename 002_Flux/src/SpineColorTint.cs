/*
 * Holds a Spine skeleton at tintColor. The color is applied on Start and again one frame after the
 * skeleton reports a reset. It is also applied before each skeleton update when updateEveryFrame
 * is set or when running inside the editor.
 */
using UnityEngine;
using System.Collections;

[ExecuteInEditMode]
public class SpineColorTint : MonoBehaviour
{
	public SkeletonAnimation spineAnimation;
	public Color tintColor = Color.white;
    
	public bool updateEveryFrame = false;
	
	
    void Start()
    {
        
        ForceUpdate();
		if (spineAnimation!=null)
		{
			spineAnimation.OnReset+= OnSkeletonReset;
			spineAnimation.OnPreUpdate +=OnSkeletonUpdate;
		}
    }
    void OnDestroy()
    {
        if(spineAnimation!=null)
        {
            spineAnimation.OnReset-= OnSkeletonReset;
			spineAnimation.OnPreUpdate -=OnSkeletonUpdate;
        }
    }
	void OnSkeletonUpdate(SkeletonRenderer skeletonRenderer)
	{
		// Application.isEditor is also true in play mode inside the editor, so the tint is
		// reapplied every skeleton update there.
		if (updateEveryFrame || Application.isEditor)
			ForceUpdate();
    }
    public void ForceUpdate()
    {
        if (spineAnimation != null && spineAnimation.skeleton != null)
        {
            spineAnimation.skeleton.R = tintColor.r;
            spineAnimation.skeleton.G = tintColor.g;
            spineAnimation.skeleton.B = tintColor.b;
            spineAnimation.skeleton.A = tintColor.a;
        }
    }
    void OnSkeletonReset(SkeletonRenderer skeletonRenderer)
    {
        // The tint is written one frame after the reset, through the coroutine below, not during
        // the reset callback.
        StartCoroutine(DelayedResetTint());
    }

    IEnumerator DelayedResetTint()
    {
        yield return null;
        ForceUpdate();
    }
}
