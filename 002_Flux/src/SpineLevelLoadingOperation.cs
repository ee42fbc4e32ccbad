/*
 * Preloads Spine skeleton data across frames as a level loading step. Load starts the coroutine,
 * and IsComplete turns true when the coroutine finishes or Cancel stops it.
 */
using UnityEngine;
using System.Collections;

public class SpineLevelLoadingOperation : MonoBehaviour, LevelLoadingOperation 
{
	public SkeletonDataAsset[] skeletons;
	
	private bool loading = false;
	
	public void Load()
	{
        loading = true;
        // The coroutine is started by name, so Cancel can stop it by the same name.
        StartCoroutine("LoadSkeletons");
	}
	
    public void Cancel()
    {
        StopCoroutine("LoadSkeletons");
        loading = false;
    }

	public bool IsComplete()
	{
        return !loading;
	}
	
	IEnumerator LoadSkeletons()
	{
        yield return null;
		for(int idx = 0; idx < skeletons.Length; ++idx)
		{
			skeletons[idx].GetSkeletonData(false);
			// Loads are spaced 0.25 s apart, so four skeletons take about a second after the first
			// frame's wait.
			yield return new WaitForSeconds(0.25f);
		}
		
		loading = false;
	}
}
