/*
 * Shows dialog lines as a stack that slides along a chain of target points, with an optional
 * portrait beside the newest line. Each ShowLine pushes a line, or a blank, into slot 0 at the
 * spawn point. It then returns the entry past the last target to a pool of inactive line objects
 * and tweens every slot i toward targets[i], while slot 0 fades in and the last slot fades out.
 * ShowLine, Skip and Reset share the slot list and the pool, and Awake must run first so the list
 * holds one entry per target. ShowLine sets IsAnimating, and the move tweens' completion callback
 * or Skip clears it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DialogActorRenderer : MonoBehaviour
{
    public PlayerCharacter currentCharacter = PlayerCharacter.LastCharacter;

    public Image profileImage;
    public RectTransform profileImageRect;
    public RectTransform profileImageParent;
    public Transform spawnLocation;
    public Transform[] targets;

    public DialogLineUI dialogLinePrefab;

    /// <summary>
    /// The index is the slot, and null marks an empty slot; after Awake there is one entry per
    /// target, and since ShowLine inserts at the front and trims the back, the count stays at
    /// targets.Length.
    /// </summary>
    private List<DialogLineUI> dialogLines = new List<DialogLineUI>();
    private bool _isAnimating = false;

    /// <summary>
    /// uniqueId of the last portrait fade, kept so that resuming the fade can cancel the one before
    /// it.
    /// </summary>
    private int profileImageTweenId = -1;

    public bool IsAnimating { get { return _isAnimating; } }

    /// <summary>
    /// Starts ShowRte by name, which yields one frame and ends.
    /// </summary>
    public void Show()
    {
        StartCoroutine("ShowRte");
    }

    public IEnumerator ShowRte()
    {
        yield return null;
    }

    /// <summary>
    /// Inactive, transparent line objects ready for reuse; lines are taken from the front and
    /// returned at the back.
    /// </summary>
    List<DialogLineUI> dialogLinePool = new List<DialogLineUI>();

    public void Awake()
    {
        // Prefills one pooled line per target so the first targets.Length lines need no
        // Instantiate, and seeds the slot list with the same number of nulls.
        for (int i = 0; i < targets.Length; i++)
        {
            dialogLines.Add(null);

            GameObject obj = (GameObject)GameObject.Instantiate(dialogLinePrefab.gameObject, spawnLocation.position, Quaternion.identity);
            var dialogLine = obj.GetComponent<DialogLineUI>();
            dialogLine.transform.SetParent(transform, false);

            dialogLine.canvasGroup.alpha = 0.0f;

            obj.SetActive(false);

            dialogLinePool.Add(dialogLine);
        }
    }

    public void Reset()
    {
        // Skip runs first so tweens are cancelled and lines are snapped before they are
        // deactivated; iTween animations on this object are then stopped too.
        Skip();

        iTween.Stop(gameObject);

        for (int i = 0; i < dialogLines.Count; i++)
        {
            DialogLineUI line = dialogLines[i];

            if (line != null)
            {
                dialogLinePool.Add(line);
                dialogLinePool[dialogLinePool.Count - 1].gameObject.SetActive(false);
            }
        }

        // Slots are nulled, not removed, so the list keeps one entry per target for ShowLine.
        for (int i = 0; i < dialogLines.Count; i++)
            dialogLines[i] = null;

        _isAnimating = false;
    }

    public void ShowLine(DialogDefinition.DialogLine line, DialogDefinition.Style style = DialogDefinition.Style.Normal)
    {
        if (line == null)
        {
            // A blank line still takes slot 0 and pushes older lines down, and the portrait is
            // hidden at once.
            dialogLines.Insert(0, null);

            profileImage.SetAlpha(0.0f);
        }
        else
        {
            GameObject obj;
            DialogLineUI dialogLine;

            // Reuses a pooled line when there is one; otherwise a new one is made at the spawn
            // point under this object.
            if (dialogLinePool.Count > 0)
            {
                dialogLine = dialogLinePool[0];
                dialogLinePool.RemoveAt(0);
            }
            else
            {
                obj = (GameObject)GameObject.Instantiate(dialogLinePrefab.gameObject, spawnLocation.position, Quaternion.identity);
                dialogLine = obj.GetComponent<DialogLineUI>();
                dialogLine.transform.SetParent(transform, false);
            }

            // Made transparent before activation, so it appears only through the fade-in at the
            // end of ShowLine.
            dialogLine.canvasGroup.alpha = 0.0f;

            dialogLine.gameObject.SetActive(true);

            dialogLine.currentCharacter = currentCharacter;
            dialogLine.SetLine(line);
            dialogLine.SetStyle(style);
            // Cleared so a reused line drops the portrait offset from its last use; it is set
            // again below only when a portrait is shown.
            dialogLine.Offset = 0.0f;

            dialogLines.Insert(0, dialogLine);

            // Starts at the spawn point, and the move tween below carries it to targets[0].
            dialogLines[0].transform.localPosition = spawnLocation.transform.localPosition;

            // A portrait is loaded only when the line names one and the DialogSystem allows
            // portraits; if the resource is missing, the portrait is hidden.
            if (dialogLine.ProfileImageName != null && !string.IsNullOrEmpty(dialogLine.ProfileImageName) && SceneManagerResource<DialogSystem>.Instance.showPortraits)
            {
                Debug.Log("Loading profile image " + dialogLine.ProfileImageName);
                var profileImageResource = (Sprite)Resources.Load<Sprite>(dialogLine.ProfileImageName);
                if (profileImageResource == null)
                {
                    profileImage.SetAlpha(0.0f);
                }
                else
                {
                    if (profileImage.sprite != profileImageResource)
                    {
                        profileImage.sprite = profileImageResource;

                        profileImage.SetAlpha(0.0f);

                        // Each side is at least 350, so a 500x300 sprite gives 500x350, placed at
                        // x = -125, a quarter of its width to the left.
                        profileImageRect.sizeDelta = new Vector2(Mathf.Max(350.0f, profileImageResource.rect.width), Mathf.Max(350.0f, profileImageResource.rect.height));
                        profileImageRect.SetX(-profileImageRect.sizeDelta.x * 0.25f);

                        profileImage.GetComponent<RectTransform>().localScale = new Vector3(dialogLine.FlipProfileImage ? -1.0f : 1.0f, 1.0f, 1.0f);

                        // A new sprite fades in from 0 over 0.5 s.
                        profileImageTweenId = LeanTween.value(gameObject, (float val) =>
                        {
                            profileImage.SetAlpha(val);
                        }, 0.0f, 1.0f, 0.5f).uniqueId;
                    }
                    else if (profileImage.color.a < 1.0f)
                    {
                        // Same sprite but partly faded: the fade resumes from the current alpha
                        // over the remaining share of 0.5 s, so alpha 0.4 gives 0.3 s.
                        LeanTween.cancel(profileImageTweenId);
                        profileImageTweenId = LeanTween.value(gameObject, (float val) =>
                        {
                            profileImage.SetAlpha(val);
                        }, profileImage.color.a, 1.0f, (1.0f - profileImage.color.a) * 0.5f).uniqueId;
                    }

                    // Moved last among its siblings so it draws over them.
                    profileImageParent.SetAsLastSibling();

                    // Height is taken from targets[1], so at least two targets are needed; a
                    // 350-high portrait sits 52.5 above that target.
                    profileImageParent.SetY(targets[1].position.y + profileImageRect.sizeDelta.y * 0.15f);

                    // The text is pushed right by the portrait width times the line's padding
                    // scale, for example 500 x 1.0 = 500.
                    dialogLine.Offset = profileImageRect.sizeDelta.x * dialogLine.profileImagePaddingScale;
                }
            }
            else
            {
                profileImage.SetAlpha(0.0f);
            }
        }

        // After an insert the list holds one entry too many, so the oldest one is returned to the
        // pool, hidden, and removed.
        if (dialogLines.Count > targets.Length)
        {
            if (dialogLines[dialogLines.Count - 1] != null)
            {
                dialogLinePool.Add(dialogLines[dialogLines.Count - 1]);
                dialogLinePool[dialogLinePool.Count - 1].canvasGroup.alpha = 0.0f;
                dialogLinePool[dialogLinePool.Count - 1].gameObject.SetActive(false);
            }
            dialogLines.RemoveAt(dialogLines.Count - 1);
        }

        // Every filled slot i moves to targets[i] over 0.5 s with ease-in-out.
        for (int i = 0; i < dialogLines.Count; i++)
        {
            if (dialogLines[i] != null)
            {
                _isAnimating = true;

                LTDescr tween = LeanTween.moveLocal(dialogLines[i].gameObject, targets[i].localPosition, 0.5f).setEase(LeanTweenType.easeInOutQuad);
                // The newest line's tween clears IsAnimating, or every older line's tween when the
                // newest slot is blank; all tweens share the same 0.5 s duration.
                if (i == 0 || dialogLines[0] == null)
                {
                    tween.setOnComplete(OnAnimationComplete);
                }
            }
        }

        // The newest line fades in, while the line now in the last slot fades out as it moves
        // there.
        if (dialogLines[0] != null)
        {
            DialogLineUI dialogLine = dialogLines[0];

            LeanTween.value(gameObject, (float val) =>
            {
                dialogLine.canvasGroup.alpha = val;
            }, 0.0f, 1.0f, 0.5f);
        }

        if (dialogLines[dialogLines.Count - 1] != null)
        {
            DialogLineUI dialogLine = dialogLines[dialogLines.Count - 1];

            LeanTween.value(gameObject, (float val) =>
            {
                dialogLine.canvasGroup.alpha = val;
            }, 1.0f, 0.0f, 0.5f);
        }
    }

    /// <summary>
    /// Snaps every line to its target and ends any typing; cancelling on this object also stops
    /// portrait and alpha fades, so their end values are set here.
    /// </summary>
    public void Skip()
    {
        LeanTween.cancel(gameObject);

        // A portrait only ever fades in (it is hidden at once), so one part shown is shown whole.
        if (profileImage.color.a > 0.0f)
            profileImage.SetAlpha(1.0f);

        if (dialogLines.Count > 0)
        {
            if (dialogLines[0] != null)
                dialogLines[0].canvasGroup.alpha = 1.0f;
            if (dialogLines[dialogLines.Count - 1] != null)
                dialogLines[dialogLines.Count - 1].canvasGroup.alpha = 0.0f;
        }

        for (int i = 0; i < dialogLines.Count; i++)
        {
            if (dialogLines[i] != null)
            {
                LeanTween.cancel(dialogLines[i].gameObject);
                dialogLines[i].Skip();
                dialogLines[i].transform.localPosition = targets[i].localPosition;
            }
        }

        _isAnimating = false;
    }

    /// <summary>
    /// Completion callback of the move tweens; it only clears the flag.
    /// </summary>
    public void OnAnimationComplete()
    {
        if (_isAnimating)
        {
            _isAnimating = false;
        }
    }

    /// <summary>
    /// Editor guide that draws the path from the spawn point through each target in slot order.
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.white;

        if (targets.Length > 0 && spawnLocation != null)
            Gizmos.DrawLine(spawnLocation.position, targets[0].position);

        for (int i = 0; i < targets.Length - 1; i++)
            Gizmos.DrawLine(targets[i].position, targets[i + 1].position);
    }
}
