/*
 * Fades the colour of the Spine skeleton found on the triggering object or its children toward one
 * colour over blendTime, leaving the slots named in excludedSlots untouched.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Sprites/Fade Slots Color")]
public class FadeSlotsColor : TriggerHandler
{
    public string[] excludedSlots;
    
    public Color color = Color.white;
    public float blendTime = 1f;

    public override void HandleTrigger(GameObject other, object[] args)
    {
        SpineColorController spineCtlr = other.GetComponentInChildren<SpineColorController>();
        if (spineCtlr!= null)
        {
            spineCtlr.FadeSlots(color, blendTime, excludedSlots);
        }
    }
}
