/*
 * Removes an object after a delay followed by a blinking phase. Update counts time scaled by the
 * chosen type until the delay passes, then flashes the renderers for just over two seconds. After
 * that it despawns the object into its pool or destroys it, and OnSpawned resets this state when a
 * pooled copy is reused.
 */
using UnityEngine;
using PathologicalGames;

public class TimedDespawner : MonoBehaviour
{
	public Renderer[] blinkRenderers;
	public bool autoFindBlinkRenderers;

	public float delay = 1.0f;
	public TimeScaleType timeScaleType = TimeScaleType.Enemy;

	public bool isPooled = false;
	public string poolName = string.Empty;

	private bool blinking = false;
	private bool blinked = false;
	private float blinkTime = 0.0f;
	private float currentTime = 0.0f;

	public bool Blinking
	{
		get { return(this.blinking); }
	}

	public bool Blinked
	{
		get { return(this.blinked); }
	}

	void Start()
	{
		if(this.autoFindBlinkRenderers)
		{
			blinkRenderers = GetComponentsInChildren<Renderer>();
		}
	}

	void OnSpawned()
	{
		currentTime = 0.0f;
		blinkTime = 0.0f;
		blinking = false;
		// Renderers are turned back on only if they were left hidden, since an object can be
		// despawned mid-blink.
		if(blinked && blinkRenderers != null)
		{
			for(int i = 0; i < blinkRenderers.Length; i++)
			{
				blinkRenderers[i].enabled = true;
			}
		}
		blinked = false;
	}

	void Update()
	{
		if(blinking)
		{
			blinkTime += TimeUtils.GetDeltaTime(this.timeScaleType);
			// The flash follows Time.time, not blinkTime: sin(15t) is negative for half of each
			// cycle of about 0.42 s, and the renderers are hidden for that half.
			float val = Mathf.Sin(Time.time * 15.0f);
			if(val < 0.0f && !blinked)
			{
				blinked = true;
				for(int i = 0; i < blinkRenderers.Length; i++)
				{
					blinkRenderers[i].enabled = false;
				}
			}
			else if(val >= 0.0f && blinked)
			{
				blinked = false;
				for(int i = 0; i < blinkRenderers.Length; i++)
				{
					blinkRenderers[i].enabled = true;
				}
			}

			if(blinkTime > 2.0f)
			{
				if(isPooled)
				{
					PoolManager.Pools[poolName].Despawn(transform);
				}
				else
				{
					GameObject.Destroy(gameObject);
				}
			}
		}
		else
		{
			currentTime += TimeUtils.GetDeltaTime(this.timeScaleType);
			if(currentTime >= this.delay)
			{
				blinking = true;
			}
		}
	}
}
