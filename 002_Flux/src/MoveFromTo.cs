/*
 * Tweens its object in local space between the start and end positions with iTween. Each play
 * first snaps to the opposite end, so the tween always covers the full path, and every method
 * stops any running tween of this component before acting.
 */
using UnityEngine;

public class MoveFromTo : MonoBehaviour
{
    private string _animName = "bratara.utils.MoveFromTo";
    private string AnimName
    {
        get
        {
            // Appending the instance ID gives each object its own tween name, so stopping by name
            // cancels only this object's tween.
            return this._animName + gameObject.GetInstanceID(); ;
        }
    }

    [SerializeField]
    private float time = 1f;
    public iTween.EaseType easeType = iTween.EaseType.easeInOutCirc;
    public Vector3 start;
    public Vector3 end;
    public float delay;

    /// <summary>
    /// Total duration in seconds: a delay of 0.5 and a time of 1 give 1.5.
    /// </summary>
    public float Time { get { return delay+time; } }

    void OnDisable()
    {
        iTween.StopByName(gameObject, AnimName);
    }

    public void PlayStartToEnd()
    {
        iTween.StopByName(gameObject, AnimName);
        transform.localPosition = this.start;
        iTween.MoveTo(gameObject, iTween.Hash(
                                  "islocal", true,
                                  "name", AnimName,
                                  "position", end,
                                  "time", time,
                                  "easetype", easeType,
                                  "delay", delay));
    }

    public void PlayEndToStart()
    {
        iTween.StopByName(gameObject, AnimName);
        transform.localPosition = this.end;
		iTween.MoveTo (gameObject, iTween.Hash(
							"islocal", true, 
							"name", AnimName,
							"position", start, 
							"time", time,
							"easetype", easeType,
							"delay", delay));
    }

    public void GotoEnd()
    {
		iTween.StopByName (gameObject, AnimName);
        transform.localPosition = this.end;
    }

    public void GotoStart()
    {
		iTween.StopByName (gameObject, AnimName);
        transform.localPosition = this.start;
    }

    public void Reset()
    {
		iTween.StopByName (gameObject, AnimName);
    }
}
