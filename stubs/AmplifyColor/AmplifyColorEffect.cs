// Stand-in for Amplify Color's camera effect (no renderer): the LUTs and blend amount, with BlendTo blending over time.
using System;
using UnityEngine;

public class AmplifyColorEffect : MonoBehaviour
{
	public Texture2D LutTexture;
	public Texture2D LutBlendTexture;
	public float BlendAmount;

	private float blendTime;
	private Action onFinishBlend;

	public void BlendTo(Texture2D blendTargetLUT, float blendTimeInSec, Action onFinishBlend)
	{
		LutBlendTexture = blendTargetLUT;
		BlendAmount = 0f;
		blendTime = blendTimeInSec;
		this.onFinishBlend = onFinishBlend;
		if (blendTime <= 0f)
			FinishBlend();
	}

	void Update()
	{
		if (blendTime <= 0f || LutBlendTexture == null)
			return;
		BlendAmount += Time.deltaTime / blendTime;
		if (BlendAmount >= 1f)
			FinishBlend();
	}

	private void FinishBlend()
	{
		LutTexture = LutBlendTexture;
		LutBlendTexture = null;
		BlendAmount = 0f;
		blendTime = 0f;
		if (onFinishBlend != null)
			onFinishBlend();
	}
}
