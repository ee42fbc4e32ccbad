/*
 * Stage clear splash that freezes play behind the message. On reaching messageStartFrame it pauses
 * its sequence and sets the enemy, player and world time scales to 0. The pause lasts
 * messagePauseTime, summed from TimeUtils.deltaTime, or until Unpause when infinitePauseTime is
 * set. Both paths resume the sequence and restore the three scales to 1. Only after the pause
 * window does the base class's speed change apply. Setting Message rewrites the text mesh and
 * rescales it by the length of its longest line.
 */
using UnityEngine;

public class StageClearMessage : SplashMessage<StageClearMessage>
{
    public tk2dTextMesh messageText;

    /// <summary>
    /// Maps line length onto scale: at the min or below the scale is 1, and above it the scale is
    /// offset + fraction × factor.
    /// </summary>
    public int characterCountMin = 0;
    public int characterCountMax = 100;
    public float characterCountScaleOffset = 1f;
    public float characterCountScaleFactor = 0f;
    public float messagePauseTime = 0f;
    public bool infinitePauseTime = false;

    private string currentMessage = string.Empty;
    public string Message
    {
        get { return currentMessage; }

        set
        {
            currentMessage = value;
            messageText.text = value;
            UpdateTextScale();
        }
    }

    /// <summary>
    /// Once this reaches messagePauseTime, the pause window ends for good, because the pause
    /// condition needs it to be below messagePauseTime.
    /// </summary>
    private float currentPauseTime = 0f;

    public void Unpause()
    {
        // Does nothing unless the sequence is paused, so calling it before the pause has no
        // effect.
        if (sequence.IsPaused)
        {
            infinitePauseTime = false;
            // Filling the counter stops Update from pausing again.
            currentPauseTime = messagePauseTime;
            sequence.Resume();
            TimeUtils.SetTimeScale(TimeScaleType.Enemy, 1f);
            TimeUtils.SetTimeScale(TimeScaleType.Player, 1f);
            TimeUtils.SetTimeScale(TimeScaleType.World, 1f);
        }
    }

    protected override void Start()
    {
        // Copies any Message set before Start into the mesh before the base class starts the
        // sequence.
        messageText.text = currentMessage;
        base.Start();
        UpdateTextScale();
    }

    protected override void Update()
    {
        if (sequence != null && autoPlay && autoDestroy && sequence.IsFinished)
        {
            GameObject.Destroy(this.gameObject);
        }

        if (sequence != null)
        {
            // A messagePauseTime of 0 or less makes this false unless infinitePauseTime is set, so
            // no pause happens.
            if (sequence.CurrentFrame >= messageStartFrame && ((messagePauseTime >= 0f && currentPauseTime < messagePauseTime) || infinitePauseTime))
            {
                // With infinitePauseTime set the counter never advances, and only Unpause ends the
                // pause.
                if (sequence.IsPaused && !infinitePauseTime)
                {
                    currentPauseTime += TimeUtils.deltaTime;
                    if (currentPauseTime >= messagePauseTime)
                    {
                        sequence.Resume();
                        TimeUtils.SetTimeScale(TimeScaleType.Enemy, 1f);
                        TimeUtils.SetTimeScale(TimeScaleType.Player, 1f);
                        TimeUtils.SetTimeScale(TimeScaleType.World, 1f);
                    }
                }
                else if (!sequence.IsPaused)
                {
                    sequence.Pause();
                    TimeUtils.SetTimeScale(TimeScaleType.Enemy, 0f);
                    TimeUtils.SetTimeScale(TimeScaleType.Player, 0f);
                    TimeUtils.SetTimeScale(TimeScaleType.World, 0f);
                }
            }
            else if (messageSpeed != 1f && sequence.IsPlaying)
            {
                if (sequence.CurrentFrame >= messageStartFrame && messageSpeedSet == false)
                {
                    sequence.FrameRate = Mathf.RoundToInt(startingFramerate * messageSpeed);
                    messageSpeedSet = true;
                }
                else if (sequence.CurrentFrame >= messageEndFrame && messageSpeedSet == true)
                {
                    sequence.FrameRate = startingFramerate;
                }
            }
        }
    }

    protected void UpdateTextScale()
    {
        // Counts characters per newline-separated line to find the longest; a final segment with
        // no newline is counted after the loop.
        int lowestLineCount = int.MaxValue;
        int highestLineCount = 0;
        int currentLineCount = 0;
        char[] chars = messageText.text.ToCharArray();
        for (int i = 0; i < chars.Length; ++i)
        {
            if (chars[i] == '\n')
            {
                lowestLineCount = Mathf.Min(lowestLineCount, currentLineCount);
                highestLineCount = Mathf.Max(highestLineCount, currentLineCount);
                currentLineCount = 0;
            }
            else
            {
                currentLineCount++;
            }
        }
        if (currentLineCount > 0)
        {
            lowestLineCount = Mathf.Min(lowestLineCount, currentLineCount);
            highestLineCount = Mathf.Max(highestLineCount, currentLineCount);
        }

        // Example: with min 0, max 100, offset 1 and factor -0.5, a longest line of 50 gives
        // fraction 0.5 and scale 0.75; lines over 100 count as 100.
        if (highestLineCount > characterCountMin)
        {
            if (highestLineCount > characterCountMax)
            {
                highestLineCount = characterCountMax;
            }

            float lineCountDifference = 0;
            lineCountDifference = (float)(highestLineCount - characterCountMin) / (float)(characterCountMax - characterCountMin);
            float scaleFactor = characterCountScaleOffset + lineCountDifference * characterCountScaleFactor;
            messageText.transform.localScale = new Vector3(scaleFactor, scaleFactor, 1f);
        }
        else
        {
            // Empty text, or text whose lines are all at or below characterCountMin, resets to
            // unit scale.
            messageText.transform.localScale = Vector3.one;
        }
    }
}
