using UnityEngine;

/// <summary>
/// Shows a renderer only while the pause menu is active, or only while it is not when
/// activeWhenPaused is false. It checks the global flag each frame and sets enabled only when the
/// value must change.
/// </summary>
public class PauseActiveState : MonoBehaviour {
  public Renderer targetRenderer;
  public bool activeWhenPaused = true;

  void Awake()
  {
    if( targetRenderer == null )
    {
      targetRenderer = GetComponent<Renderer> ();
    }
  }

  void Update () {
    if( targetRenderer != null )
    {
      if( GlobalVariables.pauseMenuActive )
      {
        if( activeWhenPaused && !targetRenderer.enabled )
          targetRenderer.enabled = true;
        else if( !activeWhenPaused && targetRenderer.enabled )
          targetRenderer.enabled = false;
      }
      else
      {
        if( activeWhenPaused && targetRenderer.enabled )
          targetRenderer.enabled = false;
        else if( !activeWhenPaused && !targetRenderer.enabled )
          targetRenderer.enabled = true;
      }
    }
  }
}
