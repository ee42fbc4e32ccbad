/*
 * Fades the triggering object and each entry of secondaryTargets toward one colour. Each object
 * gets a Spine colour fade and a tk2d colour fade when it carries those components, and either
 * fade is skipped when its component is absent.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Sprites/Fade Sprite Color")]
public class FadeSpriteColor : TriggerHandler
{
    public GameObject[] secondaryTargets;
    public Color color = Color.white;
    public float blendTime = 1f;

    public override void HandleTrigger(GameObject other, object[] args)
    {
        FadeObject(other);
        for (int i = 0; i < secondaryTargets.Length; i++)
        {
            FadeObject(secondaryTargets[i]);
        }
    }

    private void FadeObject(GameObject go)
    {
        SpineColorController spineCtlr = go.GetComponentInChildren<SpineColorController>();
        if (spineCtlr != null)
        {
            spineCtlr.Fade(color, blendTime);
        }
        tkColorFade fadeCtlr = go.GetComponentInChildren<tkColorFade>();
        if (fadeCtlr != null)
        {
            // The fader's own fromColor field is passed as the start colour of the fade.
            fadeCtlr.FadeColor(fadeCtlr.fromColor, color, blendTime);
        }
    }
}
