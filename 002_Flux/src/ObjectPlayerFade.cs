using UnityEngine;

/// <summary>
/// Eases a sprite's color toward one color while any listed trigger reports the player inside, and
/// toward another color otherwise.
/// </summary>
public class ObjectPlayerFade : MonoBehaviour {
  public FadeTrigger[] triggers;
  public tk2dSprite sprite;
  public Color playerInsideColor = Color.white;
  public Color playerOutsideColor = Color.white;
  public float colorAdjustSpeed = 10.0f;
  Color targetColor = Color.white;

  // Update is called once per frame
  void Update () {
    bool playerFade = false;
    for( int i = 0; i < triggers.Length; i++ )
    {
      if( triggers[i].PlayerTriggered ) {
        playerFade = true;
        break;
      }
    }

    targetColor = ( playerFade ) ? playerInsideColor : playerOutsideColor;
    // Each frame closes deltaTime*speed of the remaining gap, about a sixth at speed 10 and 60
    // fps.
    sprite.color = Color.Lerp (sprite.color, targetColor, Time.deltaTime * colorAdjustSpeed);
  }
}
