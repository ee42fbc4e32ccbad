/*
 * Sets a Graphic's alpha from an AnimationCurve using unscaled delta time, so Time.timeScale does
 * not slow it. The loop type decides what happens at the curve's last key: disable the component,
 * restart at zero, or reverse direction.
 */
using UnityEngine;
using UnityEngine.UI;

public class GraphicAlphaTweener : MonoBehaviour
{
	private void Awake()
	{
		this.currentSpeed = this.animationSpeed;
	}

	private void Update()
	{
		// currentSpeed goes negative in ping-pong mode, which makes time run backward along the
		// curve.
		this.currentTime += Time.unscaledDeltaTime * this.currentSpeed;
		Color color = this.graphic.color;
		color.a = this.alphaCurve.Evaluate(this.currentTime);
		this.graphic.color = color;
		// In the editor the keys are read again every frame, so curve edits take effect; elsewhere
		// they are read once and cached.
		if (Application.isEditor)
		{
			this.keys = this.alphaCurve.keys;
		}
		else if (this.keys == null)
		{
			this.keys = this.alphaCurve.keys;
		}
		switch (this.loopType)
		{
		case GraphicAlphaTweener.LoopType.Once:
			if (this.currentTime >= this.keys[this.keys.Length - 1].time)
			{
				base.enabled = false;
			}
			break;
		case GraphicAlphaTweener.LoopType.Loop:
			if (this.currentTime >= this.keys[this.keys.Length - 1].time)
			{
				this.currentTime = 0f;
			}
			break;
		case GraphicAlphaTweener.LoopType.PingPing:
			if (this.currentTime >= this.keys[this.keys.Length - 1].time)
			{
				// For example, with a last key at 1 and a speed of 2, time climbs past 1, then
				// runs down at -2 until it drops below 0, then climbs again.
				this.currentSpeed = -this.animationSpeed;
			}
			else if (this.currentTime < 0f)
			{
				this.currentSpeed = this.animationSpeed;
			}
			break;
		default:
			return;
		}
	}

	public Graphic graphic;

	public AnimationCurve alphaCurve;

	public float animationSpeed = 1f;

	public GraphicAlphaTweener.LoopType loopType = GraphicAlphaTweener.LoopType.Loop;

	private float currentTime;

	private float currentSpeed;

	private Keyframe[] keys;

	public enum LoopType
	{
		Once,
		Loop,
		PingPing
	}
}
