/*
 * Destroys the assigned component, not its game object, when triggered.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Objects/Destroy Component")]
public class DestroyComponent : TriggerHandler
{
    public Component comp;

	public override void HandleTrigger(GameObject other, object[] args)
	{
		Destroy(comp);
	}
}
