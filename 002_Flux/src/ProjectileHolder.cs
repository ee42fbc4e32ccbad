/*
 * Shows projectiles pinned to holder slots until they are grabbed. Each frame, every remaining
 * projectile is snapped to the holders transform at the same index and has its lifetime reset.
 * OnGrabbed, subscribed in Start, releases the grabbed projectile and clears its slot. Once every
 * slot is empty and despawnWhenEmpty is set, the holder sprite blinks and the holder is destroyed
 * after 3 of world time.
 */
using UnityEngine;

public class ProjectileHolder : MonoBehaviour
{
    public tk2dSprite holderSprite;
    public Transform[] holders;
    public Projectile[] projectiles;
    public bool despawnWhenEmpty;
    private float currentTime = 0f;
    private bool deadBlink = false;
    public float storedPrefabScaleX = 1f;
    public float storedPrefabScaleY = 1f;

    void Start()
    {
        for(int i = 0; i < projectiles.Length; i++)
        {
            projectiles[i].OnGrabbed += OnGrabbed;
        }
    }

    void Update()
    {
        // Starts true and is cleared by any slot that still holds a projectile, so an empty
        // projectiles array counts as emptied.
        bool wasGrabbed = true;
        for(int i = 0; i < projectiles.Length; i++)
        {
            if (projectiles[i] != null)
            {
                wasGrabbed = false;
                projectiles[i].ResetLifetime();
                // holders must have at least as many entries as projectiles, since the same index
                // is used for both.
                projectiles[i].transform.position = holders[i].position;
                projectiles[i].transform.rotation = holders[i].rotation;
                projectiles[i].transform.localScale = holders[i].localScale;
            }
        }

        if (wasGrabbed && despawnWhenEmpty)
        {
            currentTime += TimeUtils.GetDeltaTime(TimeScaleType.World);

            // Sin(Time.time*20) changes sign about every 0.157 seconds of Time.time. The renderer
            // is toggled only on a sign change, which deadBlink tracks.
            float blinkSinVal = Mathf.Sin(Time.time * 20f);
            if (blinkSinVal < 0 && deadBlink == false)
            {
                deadBlink = true;
                holderSprite.GetComponent<Renderer>().enabled = false;
            }
            else if (blinkSinVal >= 0 && deadBlink == true)
            {
                deadBlink = false;
                holderSprite.GetComponent<Renderer>().enabled = true;
            }

            // currentTime only accumulates while the holder is empty, so the 3 counts from the
            // moment the last projectile was taken.
            if (currentTime >= 3f)
            {
                Destroy(gameObject);
            }
        }
    }

    void OnGrabbed(GameObject go)
    {
        for(int i = 0; i < projectiles.Length; i++)
        {
            if(projectiles[i] != null && projectiles[i].gameObject == go)
            {
                // The grabbed projectile's TimedDestroy, if it has one, is enabled once it leaves
                // the holder.
                TimedDestroy td = projectiles[i].GetComponent<TimedDestroy>();
                if(td)
                {
                    td.enabled = true;
                }
                // The projectile is detached and unsubscribed before its slot is nulled. This
                // stops Update from moving it and stops further grabs from reaching this handler.
                projectiles[i].transform.SetParent(null);
                projectiles[i].OnGrabbed -= OnGrabbed;
                projectiles[i] = null;
                break;
            }
        }
    }
}
