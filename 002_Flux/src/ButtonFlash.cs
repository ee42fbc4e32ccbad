/*
 * Plays a white flash on a ScreenAlphaReveal, either on each click of button when
 * handleButtonClick is set or when Flash is called directly; Reset cuts it back to transparent at
 * once.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ButtonFlash : MonoBehaviour
{
	public Button	            button          = null;
	public ScreenAlphaReveal	reveal			= null;
	public bool                 handleButtonClick = true;

	void Start()
    {
        if (button != null)
        {
            button.onClick.AddListener(OnButtonClick);
        }
    }

    void OnButtonClick()
    {
        if (handleButtonClick)
        {
            Flash();
        }
    }

	public virtual void Flash()
	{
		// Cancelling the reveal's running tweens first keeps a repeated flash from overlapping an
		// earlier one.
		LeanTween.cancel(reveal.gameObject);
		reveal.TransitionColor( new Color(1.0f, 1.0f, 1.0f, 0.0f), Color.white, 0.1f, 0.0f);
        reveal.TransitionColor( Color.white, new Color(1.0f, 1.0f, 1.0f, 0.0f), 0.2f, 0.1f);
	}

    public void Reset()
    {
        LeanTween.cancel(reveal.gameObject);
        reveal.SetColor( new Color(1.0f, 1.0f, 1.0f, 0.0f));
    }
}
