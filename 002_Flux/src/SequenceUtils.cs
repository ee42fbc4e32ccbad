/*
 * Helpers for sequencers: reads each timeline's target path, clones a sequencer and points its
 * timelines at new targets, and builds a transform's path through the scene hierarchy.
 */
using UnityEngine;
using WellFired;

public class SequenceUtils
{
	public SequenceUtils()
	{

	}

	public static string[] GetSequenceTargets(USSequencer sequence)
	{
		USTimelineContainer[] timelines = sequence.TimelineContainers;
		string[] result = new string[timelines.Length];
		for(int i = 0; i < result.Length; i++)
		{
			result[i] = timelines[i].affectedObjectPath;
		}

		return result;
	}
	
	/// <summary>
	/// Targets pair with timelines by index; a timeline past the end of targets, or with a null
	/// target, keeps the clone's existing target and path.
	/// </summary>
	public static GameObject Instantiate(USSequencer sequence, Transform[] targets)
	{
		GameObject newSequencer = GameObject.Instantiate(sequence.gameObject);
		USSequencer newSequencerInst = newSequencer.GetComponent<USSequencer>();
		USTimelineContainer[] newTimelines = newSequencerInst.TimelineContainers;
		
		for(int i = 0; i < newTimelines.Length; i++)
		{
			if(i < targets.Length && targets[i] != null)
			{
				newTimelines[i].AffectedObject = targets[i];
				newTimelines[i].affectedObjectPath = GetFullHierarchyPath(newTimelines[i].AffectedObject);
			}
		}
		
		return newSequencer;
	}
	
	/// <summary>
	/// Walks up to the root, putting each name in front; a child Arm under Hero gives /Hero/Arm.
	/// </summary>
	public static string GetFullHierarchyPath(Transform transform)
	{
		string path = "/" + transform.name;
		while (transform.parent != null)
		{
			transform = transform.parent;
			path = "/" + transform.name + path;
		}
		return path;
	}
}
