/*
 * Shows the Spine hero model for the character in the current stats and plays its looping idle
 * animation. SetStats switches models only when a different stats object is passed, and null stats
 * hide the whole parent. SelectHero plays one randomly chosen selection animation with its
 * optional sound, waits for it in real time, then returns to idle.
 */
using DarkTonic.MasterAudio;
using System.Collections;
using UnityEngine;

public class CharacterSelectHero : MonoBehaviour
{
	[System.Serializable]
	public class SelectionAnimation
	{
		public string animName = string.Empty;

		public float animSpeed = 1f;

		public string soundName = string.Empty;

		public float soundVolume = 1f;

		public float soundDelay;
	}

	[System.Serializable]
	public class HeroDefinition
	{
		public GameObject hero;

		public SkeletonAnimation skeletonAnimation;

		public SelectionAnimation[] selectedAnimations;

		public string idleAnimName = string.Empty;
	}

	public HeroDefinition[] heroes;

	public GameObject heroParent;

	private CharacterSelectScreen.CharacterStats _currentStats;

	private void Start()
	{
		UpdateGraphics();
	}

	public void SetStats(CharacterSelectScreen.CharacterStats stats)
	{
		// Reference comparison, so passing the same stats object again does not restart the idle
		// animation.
		if (_currentStats != stats)
		{
			_currentStats = stats;
			UpdateGraphics();
		}
	}

	public void SelectHero()
	{
		// The heroes array is indexed by the character enum value; a value with no matching entry
		// plays nothing.
		int characterIndex = (int)_currentStats.character;
		for (int i = 0; i < heroes.Length; i++)
		{
			if (i == characterIndex)
			{
				// Integer Random.Range excludes the upper bound, so each entry of
				// selectedAnimations is equally likely.
				int animIndex = Random.Range(0, heroes[i].selectedAnimations.Length);
				StartCoroutine(PlaySelectAnimation(heroes[i].skeletonAnimation, heroes[i].selectedAnimations[animIndex], heroes[i].idleAnimName));
				break;
			}
		}
	}

	private void UpdateGraphics()
	{
		if (_currentStats == null)
		{
			heroParent.SetActive(value: false);
			return;
		}
		int characterIndex = (int)_currentStats.character;
		for (int i = 0; i < heroes.Length; i++)
		{
			if (i == characterIndex)
			{
				heroes[i].hero.SetActive(value: true);
				PlayIdle(heroes[i].skeletonAnimation, heroes[i].idleAnimName);
			}
			else
			{
				heroes[i].hero.SetActive(value: false);
			}
		}
		heroParent.SetActive(value: true);
	}

	private IEnumerator PlaySelectAnimation(SkeletonAnimation skeletonAnimation, SelectionAnimation selectionAnimation, string idleName)
	{
		Spine.Animation anim = skeletonAnimation.Skeleton.Data.FindAnimation(selectionAnimation.animName);
		// An animation name missing from the skeleton data skips straight to the idle loop.
		if (anim != null)
		{
			Spine.TrackEntry trackEntry = skeletonAnimation.state.SetAnimation(0, anim, loop: false);
			trackEntry.TimeScaleType = TimeScaleType.Player;
			trackEntry.TimeScale = selectionAnimation.animSpeed;
			if (!string.IsNullOrEmpty(selectionAnimation.soundName))
			{
				MasterAudio.PlaySound(selectionAnimation.soundName, selectionAnimation.soundVolume, null, selectionAnimation.soundDelay);
			}
			// Waiting in real time ignores Unity's time scale, and dividing by animSpeed matches
			// the sped-up track: a 2 second animation at animSpeed 2 waits 1 second.
			float finishTime = Time.realtimeSinceStartup + anim.Duration / selectionAnimation.animSpeed;
			while (Time.realtimeSinceStartup < finishTime)
			{
				yield return null;
			}
		}
		PlayIdle(skeletonAnimation, idleName);
	}

	private void PlayIdle(SkeletonAnimation skeletonAnimation, string animName)
	{
		Spine.TrackEntry trackEntry = skeletonAnimation.state.SetAnimation(0, animName, loop: true);
		trackEntry.TimeScaleType = TimeScaleType.Player;
		trackEntry.TimeScale = 1f;
	}
}
