using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

// Menu navigation (J04, J09, J10): MainMenuSoundManager's sounds and their blocking, and the extras
// lists scrolled by UIScroller as their items are selected.
public class MenuTests
{
	readonly EventSystem eventSystem;

	public MenuTests()
	{
		PlayerLoop.Reset();
		eventSystem = new GameObject("EventSystem").AddComponent<EventSystem>();
	}

	[Fact]
	public void SelectionAndAcceptSoundsAreSilentWhileACallerBlocksThem()
	{
		new GameObject("MasterAudio").AddComponent<MasterAudio>();
		Singleton<VibrationManager>.Instance.SetVibrationEnabled(false);
		MainMenuSoundManager sounds = new GameObject("MainMenuSoundManager").AddComponent<MainMenuSoundManager>();
		sounds.selectSoundName = "Menu Select";
		sounds.acceptSoundName = "Menu Accept";
		Button campaign = new GameObject("Campaign").AddComponent<Button>();
		Button regular = new GameObject("Regular").AddComponent<Button>();
		Assert.Same(sounds, MainMenuSoundManager.Instance);

		eventSystem.SetSelectedGameObject(campaign.gameObject);
		PlayerLoop.Step();
		Assert.True(MasterAudio.IsSoundGroupPlaying("Menu Select"));
		MasterAudio.StopAllOfSound("Menu Select");

		// As SubMenuCampaign opens the difficulty popup: three frames blocked, during which the
		// popup selects its own button.
		MainMenuSoundManager.Instance.NotifyBlockForFrameCount(3);
		PlayerLoop.Step();
		eventSystem.SetSelectedGameObject(regular.gameObject);
		MainMenuSoundManager.Instance.PlayAccept();
		PlayerLoop.Step();
		Assert.False(MasterAudio.IsSoundGroupPlaying("Menu Select"));
		Assert.False(MasterAudio.IsSoundGroupPlaying("Menu Accept"));

		PlayerLoop.RunFrames(2);
		MainMenuSoundManager.Instance.PlayAccept();
		Assert.True(MasterAudio.IsSoundGroupPlaying("Menu Accept"));
	}

	static RectTransform Rect(string name, Transform parent, float width, float height, float y)
	{
		RectTransform rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
		rect.SetParent(parent, false);
		rect.sizeDelta = new Vector2(width, height);
		rect.localPosition = new Vector3(0f, y, 0f);
		return rect;
	}

	[Fact]
	public void SelectingAnItemOutOfViewScrollsTheListUntilItShows()
	{
		// A 100 high view over five 100 high rows.
		RectTransform view = Rect("Scroll", null, 100f, 100f, 0f);
		ScrollRect scrollRect = view.gameObject.AddComponent<ScrollRect>();
		scrollRect.content = Rect("Content", view, 100f, 500f, 0f);
		UIScroller scroller = view.gameObject.AddComponent<UIScroller>();
		RectTransform[] rows = new RectTransform[5];
		for (int i = 0; i < rows.Length; i++)
		{
			rows[i] = Rect("Row" + i, scrollRect.content, 100f, 100f, 200f - 100f * i);
			rows[i].gameObject.AddComponent<Button>();
			rows[i].gameObject.AddComponent<SelectableScrollTo>().scroller = scroller;
		}
		scroller.SetVerticalPosition(1f);
		Assert.True(scroller.IsItemVisible(rows[0]));
		Assert.False(scroller.IsItemVisible(rows[3]));

		eventSystem.SetSelectedGameObject(rows[3].gameObject);
		Assert.True(scroller.IsScrolling());
		Assert.True(PlayerLoop.RunUntil(() => !scroller.IsScrolling(), 300));

		Assert.True(scroller.IsItemVisible(rows[3]));
		Assert.False(scroller.IsItemVisible(rows[0]));
		// Row 3 starts 300 below the top of the 400 that scroll: the view's top is at 300.
		Assert.Equal(0.25f, scrollRect.verticalNormalizedPosition, 3);

		// Back to row 1: the least move that shows it puts it at the top of the view.
		eventSystem.SetSelectedGameObject(rows[1].gameObject);
		Assert.True(PlayerLoop.RunUntil(() => !scroller.IsScrolling(), 300));
		Assert.Equal(0.75f, scrollRect.verticalNormalizedPosition, 3);
	}
}
