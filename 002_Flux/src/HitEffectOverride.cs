using UnityEngine;
using PathologicalGames;

/// <summary>
/// A specialized component that can override how a hit interacts with a trigger.
/// Gets attached to a trigger and tells projectiles and weapon hits
/// to use the hit effect rules specified.
/// </summary>
public class HitEffectOverride : MonoBehaviour
{
    // These will start out true by default since destructible things would most likely only want to play breaking sound effects and screen shake on hit
    public bool playBlood = true;       // If true this will play blood and body hit effects
    /// <summary>
    /// These fields default to true.
    /// </summary>
    public bool playHit = true;         // If true this will play hit effects, such as spark effects
    public bool playSound = true;       // If true this will play sound effects
}
