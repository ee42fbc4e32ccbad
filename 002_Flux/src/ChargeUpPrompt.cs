/*
 * Plays a short charge-up prompt: an enter animation, then the charged sprite held for
 * chargedDisplayTime, then an optional exit animation. After that the object is despawned to its
 * pool or destroyed. Update advances the PlaybackState machine each frame, and both Start and
 * OnSpawned restart the sequence so pooled instances replay it.
 */
using PathologicalGames;
using UnityEngine;

public class ChargeUpPrompt : MonoBehaviour
{
	public enum PlaybackState
	{
		Idle,
		Entering,
		Charged,
		Exiting
	}

	public tk2dSprite sprite;
	public tk2dSpriteAnimator animator;
	public string enterAnimName = string.Empty;
	public string exitAnimName = string.Empty;
	public string chargedSpriteName = string.Empty;
	/// <summary>
	/// Seconds the charged sprite stays up, counted with the global time scale.
	/// </summary>
	public float chargedDisplayTime = 0.5f;
	/// <summary>
	/// When this is set, poolName has to name the PoolManager pool to despawn into.
	/// </summary>
	public bool isPooled = false;
	public string poolName = string.Empty;
	private float currentTime = 0F;
    PlaybackState playState = PlaybackState.Idle;

    private void Start()
	{
		if (animator != null && !string.IsNullOrEmpty(enterAnimName))
		{
			animator.Play(enterAnimName);
            playState = PlaybackState.Entering;
        }
	}

    void OnSpawned()
    {
        if (animator != null && !string.IsNullOrEmpty(enterAnimName))
        {
            animator.Play(enterAnimName);
            playState = PlaybackState.Entering;
        }
    }

        private void Update()
	{
        // Without an enter animation the state stays Idle, and Update does nothing.
        if (playState == PlaybackState.Entering)
        {
            if (animator.IsPlaying(enterAnimName))
                return;

            sprite.SetSprite(chargedSpriteName);
            currentTime = 0F;
            playState = PlaybackState.Charged;
        }
        else if (playState == PlaybackState.Charged)
        {
            currentTime = currentTime + TimeUtils.GetDeltaTime(TimeScaleType.Global);
            if (currentTime < chargedDisplayTime)
                return;

            // Without an exit animation, the prompt is removed as soon as the charged time ends.
            if (animator != null && !string.IsNullOrEmpty(exitAnimName))
            {
                animator.Play(exitAnimName);
                playState = PlaybackState.Exiting;
            }
            else
            {
                playState = PlaybackState.Idle;
                if (isPooled)
                {
                    PoolManager.Pools[poolName].Despawn(transform);
                }
                else
                {
                    Destroy(gameObject);
                }
            }

        }
        else if (playState == PlaybackState.Exiting)
        {
            if (animator.IsPlaying(exitAnimName))
                return;

            if (isPooled)
            {
                PoolManager.Pools[poolName].Despawn(transform);
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}
