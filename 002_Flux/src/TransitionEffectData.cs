/*
 * Per-transition settings: curves for threshold, threshold range, desaturation, blur and fade,
 * plus a duration and a tint colour.
 */
using UnityEngine;

public class TransitionEffectData : MonoBehaviour
{
    public AnimationCurve thresholdCurve;
    public AnimationCurve thresholdRangeCurve;
    public AnimationCurve desaturationCurve;
    public AnimationCurve blurCurve;
    public AnimationCurve fadeCurve;
    public float duration = 1;
    public Color tintColor = Color.gray;
}
