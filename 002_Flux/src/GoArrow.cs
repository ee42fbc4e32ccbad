/*
 * Animates a UI arrow: a stroke fades in through the material's "_Strength" value, a sword image
 * slides in and then bobs back and forth, and a shine pulses repeatedly. Awake gives this instance
 * its own copies of the stroke and shine materials, so changing their values here does not alter
 * the shared assets. Show and Hide flip isShowing and run iTween tweens under one name per
 * instance, so each call stops the other's running tweens. Show ends by starting Shine, which
 * keeps itself going with LeanTween. OnDisable stops all tweens and resets both materials and the
 * alpha.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GoArrow : MonoBehaviour
{
	private void Awake()
	{
		// Children are matched by reference to the original materials, so the fields must be
		// repointed to the copies only after this loop.
		Graphic[] componentsInChildren = base.GetComponentsInChildren<Graphic>();
		Material mat = new Material(this.strokeMat);
		Material mat2 = new Material(this.shineMat);
		foreach (Graphic graphic in componentsInChildren)
		{
			if (graphic.material == this.strokeMat)
			{
				graphic.material = mat;
			}
			else if (graphic.material == this.shineMat)
			{
				graphic.material = mat2;
			}
		}
		this.strokeMat = mat;
		this.shineMat = mat2;
		iTween.Init(this.swordImage.gameObject);
		iTween.Init(base.gameObject);
	}

	private void Start()
	{
		if (this.showOnStart)
		{
			this.Show();
		}
	}

	public void Show()
	{
		if (this.isShowing)
		{
			return;
		}
		this.canvasGroup.alpha = 1f;
		this.isShowing = true;
		this.mask.enabled = true;
		// Stopping by the shared instance name cancels any Hide tweens still running before the
		// new ones start.
		iTween.StopByName("GoArrow" + base.GetInstanceID());
		LeanTween.cancel(this.swordImage.gameObject);
		this.strokeMat.SetTexture("_ThresholdTex", this.textureStrokeIn);
		// The sword starts at local x -240 and eases to 30 after swordInDelay. It then bobs
		// between 30 and -15 every 0.5 seconds until stopped.
		this.swordImage.transform.localPosition = new Vector3(-240f, 0f, 0f);
		iTween.MoveTo(this.swordImage.gameObject, iTween.Hash(new object[]
		{
			"name",
			"GoArrow" + base.GetInstanceID(),
			"x",
			30f,
			"delay",
			this.swordInDelay,
			"time",
			this.swordInTime,
			"easetype",
			iTween.EaseType.easeOutQuad,
			"islocal",
			true,
			"oncomplete",
			new Action(delegate()
			{
				iTween.MoveTo(this.swordImage.gameObject, iTween.Hash(new object[]
				{
					"name",
					"GoArrow" + this.GetInstanceID(),
					"x",
					-15f,
					"time",
					0.5f,
					"islocal",
					true,
					"easetype",
					iTween.EaseType.easeInOutQuad,
					"looptype",
					iTween.LoopType.pingPong
				}));
			})
		}));
		iTween.ValueTo(base.gameObject, iTween.Hash(new object[]
		{
			"name",
			"GoArrow" + base.GetInstanceID(),
			"from",
			0f,
			"to",
			1f,
			"time",
			this.strokeInTime,
			"onupdate",
			new Action<object>(delegate(object val)
			{
				this.strokeImage.material.SetFloat("_Strength", (float)val);
				this.mask.enabled = false;
				this.mask.enabled = true;
			}),
			"oncomplete",
			new Action(delegate()
			{
				this.strokeImage.material.SetFloat("_Strength", 1f);
				this.mask.enabled = false;
				// With the stroke fully shown, the mask is turned off and the shine loop starts
				// with no delay.
				this.Shine(0f);
			})
		}));
	}

	public void Hide()
	{
		if (!this.isShowing)
		{
			return;
		}
		this.mask.enabled = true;
		this.isShowing = false;
		// This also stops the sword's endless back-and-forth from Show, since it shares the same
		// name.
		iTween.StopByName("GoArrow" + base.GetInstanceID());
		iTween.MoveTo(this.swordImage.gameObject, iTween.Hash(new object[]
		{
			"name",
			"GoArrow" + base.GetInstanceID(),
			"x",
			270f,
			"time",
			this.swordOutTime,
			"easetype",
			iTween.EaseType.easeInBack,
			"islocal",
			true
		}));
		this.strokeMat.SetTexture("_ThresholdTex", this.textureStrokeOut);
		this.strokeMat.SetFloat("_Strength", 1f);
		iTween.ValueTo(base.gameObject, iTween.Hash(new object[]
		{
			"name",
			"GoArrow" + base.GetInstanceID(),
			"from",
			1f,
			"to",
			0f,
			"delay",
			this.strokeOutDelay,
			"time",
			this.strokeOutTime,
			"onupdate",
			new Action<object>(delegate(object val)
			{
				this.strokeMat.SetFloat("_Strength", (float)val);
				this.mask.enabled = false;
				this.mask.enabled = true;
			}),
			"oncomplete",
			new Action(delegate()
			{
				this.strokeMat.SetFloat("_Strength", 0f);
				iTween.StopByName("GoArrowShine" + this.GetInstanceID());
				this.canvasGroup.alpha = 0f;
			})
		}));
	}

	public void Shine(float delay = 0f)
	{
		// Cancels LeanTween work on the sword object, then tweens the shine strength from 0 to 1
		// over one second. When that finishes, Shine calls itself with a one-second delay, so the
		// pulse repeats until Show or OnDisable cancels it.
		LeanTween.cancel(this.swordImage.gameObject);
		LeanTween.value(this.swordImage.gameObject, delegate(float val)
		{
			this.shineMat.SetFloat("_Strength", val);
		}, 0f, 1f, 1f).setDelay(delay).setOnComplete(delegate
		{
			this.Shine(1f);
		});
	}

	private void OnDisable()
	{
		iTween.StopByName("GoArrowShine" + base.GetInstanceID());
		iTween.StopByName("GoArrow" + base.GetInstanceID());
		LeanTween.cancel(this.swordImage.gameObject);
		this.shineMat.SetFloat("_Strength", 0f);
		this.strokeMat.SetFloat("_Strength", 0f);
		this.isShowing = false;
		this.canvasGroup.alpha = 0f;
	}

	public Image swordImage;

	public Image strokeImage;

	public Material strokeMat;

	public Material shineMat;

	public float strokeInTime;

	public float swordInDelay;

	public float swordInTime;

	public float swordPingPongTime;

	public Mask mask;

	public float swordOutTime;

	public float strokeOutTime;

	public float strokeOutDelay;

	public CanvasGroup canvasGroup;

	public Texture2D textureStrokeIn;

	public Texture2D textureStrokeOut;

	/// <summary>
	/// Guards Show and Hide so that repeated calls in the same state do nothing.
	/// </summary>
	public bool isShowing;

	public bool showOnStart;
}
