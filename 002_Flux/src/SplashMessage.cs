/*
 * Base for splash messages driven by a Flux sequence. Start records the sequence's frame rate and
 * plays it if autoPlay is set. Update destroys the object once an auto-played, auto-destroyed
 * sequence finishes. From messageStartFrame until messageEndFrame, Update runs the sequence at
 * messageSpeed times its original rate.
 */
using UnityEngine;

public class SplashMessage<T> : SceneManagerResource<T> where T : MonoBehaviour
{
    public Flux.FSequence sequence;
    public int messageStartFrame;
    /// <summary>
    /// Set once the changed rate has been applied, so it is not applied again each frame.
    /// </summary>
    protected bool messageSpeedSet = false;

    public bool autoPlay = true;
    public bool autoDestroy = true;
    public bool playSounds = true;
    public float messageSpeed = 1f;
    public int messageEndFrame = 1000;

    public string startSoundName = string.Empty;
    public string endSoundName = string.Empty;

    /// <summary>
    /// Start overwrites this with the sequence's own rate; the default only stands when no sequence
    /// is assigned.
    /// </summary>
    protected int startingFramerate = 60;

    public void PlayStartSound()
    {
        if (playSounds && !string.IsNullOrEmpty(startSoundName))
        {
            // Sounds play only when no LevelController exists or it is in the Ready state.
            if (LevelController.Instance == null || LevelController.Instance.CurrentState == LevelController.State.Ready)
            {
                DarkTonic.MasterAudio.MasterAudio.PlaySound(startSoundName);
            }
        }
    }

    public void PlayEndSound()
    {
        if (playSounds && !string.IsNullOrEmpty(endSoundName))
        {
            if (LevelController.Instance == null || LevelController.Instance.CurrentState == LevelController.State.Ready)
            {
                DarkTonic.MasterAudio.MasterAudio.PlaySound(endSoundName);
            }
        }
    }

    protected virtual void Start()
    {
        if (sequence != null)
        {
            startingFramerate = sequence.FrameRate;
        }

        if (sequence != null && autoPlay)
        {
            sequence.Play();
        }
    }

    protected virtual void Update()
    {
        if (sequence != null && autoPlay && autoDestroy && sequence.IsFinished)
        {
            GameObject.Destroy(this.gameObject);
        }
        if (sequence != null && messageSpeed != 1f && sequence.IsPlaying)
        {
            if (sequence.CurrentFrame >= messageStartFrame && messageSpeedSet == false)
            {
                // At 60 fps with messageSpeed 0.5 the rate becomes 30; RoundToInt turns 60 × 0.33
                // into 20.
                sequence.FrameRate = Mathf.RoundToInt(startingFramerate * messageSpeed);
                messageSpeedSet = true;
            }
            else if (sequence.CurrentFrame >= messageEndFrame && messageSpeedSet == true)
            {
                // No flag guards this, so the original rate is reassigned every frame past
                // messageEndFrame.
                sequence.FrameRate = startingFramerate;
            }
        }
    }
}
