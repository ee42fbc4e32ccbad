using UnityEngine;

public class SpriteFader : MonoBehaviour
{
    public tk2dSprite sprite;
    public float fadeDuration = 1;

    public Color targetColor = Color.white;
    public float fadeDelay = 0;

    private float currentTime = 0;
    private Color startColor =Color.white;
    private bool grabbedStartColor;

    public void StartFade(float delay=0)
    {
        // Starting the time at fadeDelay - delay makes the fade start after delay seconds, whatever
        // fadeDelay is: with fadeDelay 0.5 and delay 1, after 1 s; with delay 0, at once.
        currentTime = fadeDelay-delay;
        if (!grabbedStartColor)
        {
            startColor = sprite.color;
            grabbedStartColor = true;
        }
    }
    void Awake()
    {
        startColor = sprite.color;
        grabbedStartColor = true;
    }

    /// <summary>
    /// On respawn the sprite gets its original colour back and the delay restarts.
    /// </summary>
    void OnSpawned()
    {
        currentTime = 0;
        if(grabbedStartColor && sprite!=null)
        sprite.color = startColor;
    }
    


    void Update()
    {
        currentTime += Time.deltaTime;
        if (currentTime >= fadeDelay)
        {
            if (!grabbedStartColor)
            {
                startColor = sprite.color;
                grabbedStartColor = true;
            }

            // With a fadeDuration of 0, the ratio becomes infinite or NaN once the delay has
            // passed.
            sprite.color = Color.Lerp(startColor, targetColor, Mathf.Clamp01((currentTime- fadeDelay) / fadeDuration));
        }
    }
}
