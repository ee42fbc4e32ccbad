/*
 * Fades a UI Text's alpha along an animation curve each frame; the curve's last key time marks the
 * end, where the loop type decides whether to stop, restart from zero or reverse direction.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextAlphaTweener : MonoBehaviour
{
    public enum LoopType
    {
        Once = 0,
        Loop = 1,
        PingPing = 2
    };
    
    public Text text;
    public AnimationCurve alphaCurve;

    public float animationSpeed = 1.0f;
    public LoopType loopType = LoopType.Loop;

    private float currentTime = 0.0f;
    /// <summary>
    /// Signed rate applied to the curve time; ping-pong flips its sign, while the other modes keep
    /// it equal to the animationSpeed copied in Awake.
    /// </summary>
    private float currentSpeed = 0.0f;

    void Awake()
    {
        currentSpeed = animationSpeed;
    }

    // Update is called once per frame
    void Update()
    {
        currentTime += Time.deltaTime * currentSpeed;

        Color color = text.color;
        color.a = alphaCurve.Evaluate(currentTime);

        text.color = color;

        // Alpha is sampled before this check, so the frame that overshoots still shows the curve's
        // value past its last key.
        switch(loopType)
        {
            case LoopType.Once:
                if(currentTime >= alphaCurve.keys[alphaCurve.keys.Length - 1].time)
                {
                    enabled = false;
                }
                break;
            case LoopType.Loop:
                if(currentTime >= alphaCurve.keys[alphaCurve.keys.Length - 1].time)
                {
                    currentTime = 0.0f;
                }
                break;
            case LoopType.PingPing:
                {
                    if(currentTime >= alphaCurve.keys[alphaCurve.keys.Length - 1].time)
                    {
                        currentSpeed = -animationSpeed;
                    }
                    else if(currentTime < 0.0f)
                    {
                        currentSpeed = animationSpeed;
                    }
                }
                break;
        }
    }
}
