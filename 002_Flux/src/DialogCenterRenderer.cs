/*
 * Shows one dialog line at a time in the centre, crossfading from the previous one. ShowLine
 * pushes a pooled or new line into slot 0 at the spawn point. Update then fades slot 0 in and slot
 * 1 out at 4 alpha per second of unscaled time, and returns slot 1 to the pool once it is
 * invisible.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DialogCenterRenderer : MonoBehaviour
{
	public Transform spawnLocation;

	public DialogLineUI dialogLinePrefab;

	private bool _isAnimating = false;

	private List<DialogLineUI> dialogLines = new List<DialogLineUI>();
    /// <summary>
    /// Inactive line objects for reuse, taken from the front and returned at the back.
    /// </summary>
    List<DialogLineUI> dialogLinePool = new List<DialogLineUI>();
	public PlayerCharacter currentCharacter = PlayerCharacter.LastCharacter;

	public bool IsAnimating { get { return _isAnimating; } }

	public void Show()
	{
		StartCoroutine("ShowRte");
	}

	public IEnumerator ShowRte()
	{
		yield return null;
	}

	public void Reset()
	{
		// Lines end their typing, go to the pool inactive, and their slots become null; Update
		// later prunes the nulls behind slot 0.
		Skip ();

		foreach (DialogLineUI line in dialogLines)
		{
			if (line != null)
            {
                dialogLinePool.Add(line);
                dialogLinePool[dialogLinePool.Count - 1].gameObject.SetActive(false);
            }
		}

		for (int i = 0; i < dialogLines.Count; i++)
			dialogLines[i] = null;
	}

	public void ShowLine(DialogDefinition.DialogLine line, DialogDefinition.Style style = DialogDefinition.Style.Normal)
	{
		if (line == null)
		{
			// A blank pushes the shown line to slot 1, so it fades out with nothing replacing it.
			dialogLines.Insert(0, null);
		}
		else
		{
	        DialogLineUI dialogLine;

            if (dialogLinePool.Count > 0)
            {
                dialogLine = dialogLinePool[0];
                dialogLinePool.RemoveAt(0);
            }
            else
            {
                dialogLine = GameObject.Instantiate<GameObject>(dialogLinePrefab.gameObject).GetComponent<DialogLineUI>();
                dialogLine.transform.SetParent(transform, false);
            }

            dialogLine.canvasGroup.alpha = 0.0f;
            dialogLine.gameObject.SetActive(true);

			dialogLine.currentCharacter = currentCharacter;
			dialogLine.SetLine(line);
			dialogLine.SetStyle(style);

			dialogLines.Insert(0, dialogLine);

			dialogLines[0].transform.localPosition = spawnLocation.transform.localPosition;
		}
	}

	void Update()
	{
		if (dialogLines.Count > 0 && dialogLines[0] != null)
		{
			CanvasGroup newVisual = dialogLines[0].GetComponent<CanvasGroup>();

			float newAlpha = newVisual.alpha;
			// Unscaled time keeps the fade running while the game is paused; from alpha 0, a line
			// is fully shown after 0.25 s.
			newAlpha = Mathf.Clamp(newAlpha + Time.unscaledDeltaTime * 4.0f, 0.0f, 1.0f);
			newVisual.alpha = newAlpha;
		}

		// Empty slots behind the newest line are dropped, so slot 1 is always the next line to
		// fade out.
		while (dialogLines.Count > 1 && dialogLines[1] == null)
			dialogLines.RemoveAt(1);

		// Only slot 1 fades each frame; older lines wait until the ones before them are gone.
		if (dialogLines.Count > 1 && dialogLines[1] != null)
		{
			CanvasGroup oldVisual = dialogLines[1].GetComponent<CanvasGroup>();

			float oldAlpha = oldVisual.alpha;
			oldAlpha = Mathf.Clamp(oldAlpha - Time.unscaledDeltaTime * 4.0f, 0.0f, 1.0f);
			oldVisual.alpha = oldAlpha;

			if (oldAlpha <= 0.0f)
			{
				if (dialogLines[1] != null)
                {
                    dialogLinePool.Add(dialogLines[1]);
                    dialogLinePool[dialogLinePool.Count - 1].gameObject.SetActive(false);
                }
				dialogLines.RemoveAt(1);
			}
		}
	}

	/// <summary>
	/// Only ends typing; the crossfade in Update carries on.
	/// </summary>
	public void Skip()
	{
		for (int i = 0; i < dialogLines.Count; i++)
		{
			if (dialogLines[i] != null)
			{
				dialogLines[i].Skip();
			}
		}
	}

	public void OnAnimationComplete()
	{
		if (_isAnimating)
		{
			_isAnimating = false;
		}
    }
}
