/*
 * Runs a sideways-scrolling arena picker: a strip of arena tiles eases toward an x offset worked
 * out from the selected index, and a row of dots mirrors the selection and lock state. Show
 * refreshes the locks and, after a short Invoke delay, snaps the strip to item 2. Update handles
 * cancel, left/right input and the easing, and keeps EventSystem focus on the selected tile.
 * Confirming the already selected, unlocked tile plays a blur-and-fade transition, stores an
 * ArenaSession globally and loads character select.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public class SubMenuArena : MainMenuSubMenu
{
	public ArenaMenuItem[] arenaItems;
	public ArenaSelectionDot[] arenaDots;
	public RectTransform arenaTransform;
	public GaussianBlurEffect blurEffect;
	public TransitionEffect transitionEffect;
	public Image fadeImage;
	public float startOffset;

	/// <summary>
	/// Index shared by arenaItems and arenaDots; every change goes through SetSelectedItem, so the
	/// dots and targetPos stay in step with it.
	/// </summary>
	private int selectedItem;
	private float targetPos;

	private void Awake()
	{
	}

	public override void Show()
	{
		base.Show();
		for (int i = 0; i < arenaItems.Length; i++)
		{
			arenaItems[i].UpdateLock();
		}

		// Just in case
		for (int i = 0; i < arenaDots.Length; i++)
		{
			// Dots are indexed against arenaItems, so arenaItems must be at least as long as
			// arenaDots; this copies each tile's freshly updated lock state onto its dot.
			arenaDots[i].IsLocked = arenaItems[i].IsLocked;
		}
		// DelayedShow is called by name through Invoke, so renaming that method stops it running
		// without any compile error.
		Invoke("DelayedShow", 0.0125f);
	}

	private void DelayedShow()
	{
		MainMenuSoundManager.Instance.NotifyBlockForOneFrame();
		// Snaps straight to item 2 without easing, so at least three arena items are required; the
		// loop then deselects every other tile.
		SetSelectedItem(2, true);
		for (int i = 0; i < arenaItems.Length; i++)
		{
			if (i != 2)
			{
				arenaItems[i].OnDeselect(null);
				arenaDots[i].IsSelected = false;
			}
			else
			{
				arenaDots[i].IsSelected = true;
			}
		}
	}

	public override void Hide()
	{
		base.Hide();
	}

	protected override void Update()
	{
		// While a console or message popup is open, everything is skipped, including base.Update,
		// so the menu underneath takes no input.
		if (SceneManagerResource<ConsolePopup>.Exists)
			return;

		if (SceneManagerResource<MessagePopup>.Exists)
			return;

		base.Update();

		if (!parent.IsTransitioning && parent.ActiveState == this)
		{
			if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Cancel, true))
			{
				MainMenuSoundManager.Instance.PlayBack(false);
				parent.ClearState();
			}
		}

		if (IsShowing && EventSystem.current.currentSelectedGameObject != arenaItems[selectedItem].gameObject)
		{
			MainMenuSoundManager.Instance.NotifyBlockForOneFrame();
			EventSystem.current.SetSelectedGameObject(arenaItems[selectedItem].gameObject);
		}
		// Handle position
		if (!parent.IsTransitioning)
		{
			Vector2 newPos = arenaTransform.anchoredPosition;
			// Covers a fraction of the remaining gap each frame: at 60 fps, deltaTime*10 is about
			// 0.17, so roughly 17% of the distance closes per frame.
			newPos.x = Mathf.Lerp(newPos.x, targetPos, Mathf.Clamp01(Time.deltaTime * 10f));
			arenaTransform.anchoredPosition = newPos;
		}

		// Left/right are read outside the ActiveState check; the move handlers themselves gate
		// only on enabled and the index bounds.
		if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Left, false))
		{
			OnArenaMoveLeft();
		}
		else if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Right, false))
		{
			OnArenaMoveRight();
		}
	}

	/// <summary>
	/// A press on another tile only selects it. A press on the current tile confirms it, but only
	/// while enabled, with no loading screen or message popup, and with the strip settled within 10
	/// units of targetPos.
	/// </summary>
	public void OnArenaSelect(int index)
	{
		if (index == selectedItem)
		{
			if (enabled)
			{
				if (SceneManagerResource<LoadingScreen>.Exists == false)
				{
					if (Mathf.Abs(targetPos - arenaTransform.anchoredPosition.x) <= 10f && !SceneManagerResource<MessagePopup>.Exists)
					{
						if (arenaItems[selectedItem].lockObject.activeSelf)
						{
							MasterAudio.PlaySound("Error", 1f, null);
							Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.HardClick, VibrationMask.LAST_ACTIVE);
						}
						else
						{
							MasterAudio.PlaySound("Cinematic_Low_Hit_01", 1f);
							MasterAudio.PlaySound("Menu Whoosh", 1f);
							Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.ClickThenWhoosh, VibrationMask.LAST_ACTIVE);
							for (int i = 0; i < arenaItems.Length; ++i)
							{
								arenaItems[i].button.enabled = false;
								if (i == selectedItem)
									LeanTween.scale(arenaItems[i].gameObject, Vector3.one + (Vector3.one * 0.1f), 0.35f).setEasePunch();
							}

							StartCoroutine(LoadCharacterSelect());
							// Disabling the component stops Update and the move and dot handlers.
							// The coroutine keeps running, because disabling a MonoBehaviour does
							// not stop its coroutines.
							enabled = false;
						}
					}
				}
			}
        }
		else
		{
			SetSelectedItem(index);
		}
	}

	public void OnArenaMoveLeft()
	{
		if (selectedItem > 0 && enabled)
		{
			selectedItem--;
			SetSelectedItem(selectedItem);
		}
	}

	public void OnArenaMoveRight()
	{
		if (selectedItem < arenaItems.Length - 1 && enabled)
		{
			selectedItem++;
			SetSelectedItem(selectedItem);
		}
	}

	public void OnArenaDotClick(int index)
	{
		// Out-of-range indices and clicks on the current dot are ignored, so a dot only moves the
		// selection and never confirms an arena.
		if (index >= 0 && index < arenaItems.Length)
		{
			if (enabled)
			{
				if (index != selectedItem)
				{
					SetSelectedItem(index);
				}
			}
        }
	}

	private void SetSelectedItem(int index, bool skipTo = false)
	{
		selectedItem = index;
		EventSystem.current.SetSelectedGameObject(arenaItems[selectedItem].gameObject); // reselect in case it's lost by the mouse
		for (int i = 0; i < arenaDots.Length; ++i)
		{
			if (i == index) {
				arenaDots[i].IsSelected = true;
			} else {
				arenaDots[i].IsSelected = false;
			}
		}

		float tileSize = 930f;
		GridLayoutGroup grid = arenaTransform.GetComponent<GridLayoutGroup>();
		if (grid != null)
		{
			tileSize = grid.cellSize.x;
		}
		float width = GetComponent<RectTransform>().rect.width;
		// The tile's centre is taken as half a tile plus index+1 tiles from the strip's left edge,
		// and the strip shifts so that point sits mid-panel. Example: tile 930, width 1920, index
		// 2 gives itemPos 465+2790=3255 and targetPos 960-3255=-2295.
		float itemPos = (tileSize * 0.5f) + (tileSize * (index + 1));
		targetPos = (width * 0.5f) - itemPos;
		if (skipTo)
		{
			Vector2 newPos = arenaTransform.anchoredPosition;
			newPos.x = targetPos;
			arenaTransform.anchoredPosition = newPos;
        }
	}

	public override void ShowTransition()
	{
		base.ShowTransition();
	}

	public override void OnShowTransitionComplete()
	{
		base.OnShowTransitionComplete();
	}

	private IEnumerator LoadCharacterSelect()
	{
		GameObject prefab = (GameObject)Resources.Load("TransitionEffectData");
		TransitionEffectData transitionSettings = prefab.GetComponent<TransitionEffectData>();

		fadeImage.gameObject.SetActive(true);
		fadeImage.SetAlpha(0f);
		blurEffect.enabled = transitionEffect.enabled = true;
		transitionEffect.tintColor = transitionSettings.tintColor;
		// Tweens a value from 0 to 1 over the configured duration, ignoring time scale. Each curve
		// is sampled at that value, so blur, threshold, desaturation and fade alpha move together.
		LeanTween.value(gameObject, delegate (float val)
		{
			blurEffect.blurSize = transitionSettings.blurCurve.Evaluate(val);
			transitionEffect.threshold = transitionSettings.thresholdCurve.Evaluate(val);
			transitionEffect.thresholdRange = transitionSettings.thresholdRangeCurve.Evaluate(val);
			transitionEffect.desaturation = transitionSettings.desaturationCurve.Evaluate(val);
			fadeImage.SetAlpha(transitionSettings.fadeCurve.Evaluate(val));
		}, 0f, 1f, transitionSettings.duration).setIgnoreTimeScale(true);
		yield return new WaitForSeconds(transitionSettings.duration);
		SkeletonRenderer.waitForResetSignal = false;

		GlobalVariables.CurrentLevelInfo = null;
		// Session for profile 0 on the chosen tile's scene, starting at wave 0 with friendly fire
		// off, published through GlobalVariables for the scenes that follow.
		ArenaSession session = ArenaSession.Create();
		session.Init(Singleton<UserProfilesManager>.Instance.GetProfile(0));
		session.arenaLevel = arenaItems[selectedItem].sceneName;
		session.startingWave = 0;
		GlobalVariables.gameSession = session;
		GlobalVariables.friendlyFire = FriendlyFireOption.Off;

		if (EventSystem.current != null)
		{
			EventSystem.current.enabled = false;
		}

		SceneManagerResource<LoadingScreen>.Instance.SetAssetPack(SingletonAssetBundle<LevelManifest>.Instance.characterSelectAssetPackName);
		// When an AssetLoadManager exists but cannot load scenes yet, LoadLevel gets waitToLoad.
		// The loop below then polls once per frame and calls TriggerLevelLoad when loading is
		// allowed.
		bool waitToLoad = SingletonResource<AssetLoadManager>.Exists && !SingletonResource<AssetLoadManager>.Instance.CanLoadScenes;
		SceneManagerResource<LoadingScreen>.Instance.LoadLevel(GlobalConstants.CharacterSelectScene, LoadingScreen.Style.FadeToLoadScreen, 0.65f, false, waitToLoad);

		if (waitToLoad)
		{
			Debug.Log("Waiting for asset load manager to be done!");
			while (!SingletonResource<AssetLoadManager>.Instance.CanLoadScenes)
			{
				yield return null;
			}
			SceneManagerResource<LoadingScreen>.Instance.TriggerLevelLoad();
        }
	}
}
