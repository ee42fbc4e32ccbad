/*
 * Serializable holder for one SpineColorEffectType, defaulting to Tint.
 */
using UnityEngine;

[System.Serializable]
public class SpineColorEffect
{

    public SpineColorEffectType colorEffectType = SpineColorEffectType.Tint;

}
