using UnityEngine;

[AddComponentMenu("Melroto/Filters/Tag")]
public class TagTriggerFilter : TriggerFilter
{
	public string tagName = string.Empty;

	public override bool ShouldFire(TriggerBase trigger, GameObject triggerObject, object[] args)
	{
		// Ignores canFilter; Unity's CompareTag reports an error on a tag that is not defined.
		return triggerObject.CompareTag(tagName);
	}
}
