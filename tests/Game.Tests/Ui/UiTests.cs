using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Ui
{
	public class UiTests
	{
		public UiTests()
		{
			PlayerLoop.Reset();
		}

		static Toggle Tab(string name, ToggleGroup group, bool on)
		{
			Toggle toggle = new GameObject(name).AddComponent<Toggle>();
			toggle.group = group;
			toggle.isOn = on;
			toggle.gameObject.AddComponent<ToggleLock>();
			return toggle;
		}

		// Options tabs: a ToggleLock'd toggle in a group is locked while on; submitting another tab
		// through the event system turns it on and locks it, and unlocks the one it turned off.
		[Fact]
		public void SubmittingASelectedTabLocksItAndUnlocksTheOther()
		{
			EventSystem eventSystem = new GameObject("EventSystem").AddComponent<EventSystem>();
			ToggleGroup group = new GameObject("Tabs").AddComponent<ToggleGroup>();
			Toggle video = Tab("Video", group, true);
			Toggle sound = Tab("Sound", group, false);
			Assert.False(video.interactable);

			sound.Select();
			Assert.Same(sound.gameObject, EventSystem.current.currentSelectedGameObject);
			ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, new BaseEventData(eventSystem), ExecuteEvents.submitHandler);

			Assert.True(sound.isOn);
			Assert.False(video.isOn);
			Assert.False(sound.interactable);
			Assert.True(video.interactable);
		}

		// A button's colour tweens on select and on deselect start at once when useDelay is off.
		[Fact]
		public void ColourTweensOnSelectAndDeselectSkipTheDelayWhenUseDelayIsOff()
		{
			new GameObject("EventSystem").AddComponent<EventSystem>();
			Button button = new GameObject("Button").AddComponent<Button>();
			Image image = button.gameObject.AddComponent<Image>();
			PlayColorOnSelect onSelect = button.gameObject.AddComponent<PlayColorOnSelect>();
			PlayColorOnDeselect onDeselect = button.gameObject.AddComponent<PlayColorOnDeselect>();
			onSelect.to = Color.red;
			onDeselect.to = Color.blue;
			onSelect.time = onDeselect.time = 0.1f;
			onSelect.delay = onDeselect.delay = 5f;
			onSelect.useDelay = onDeselect.useDelay = false;

			button.Select();
			PlayerLoop.RunFrames(30);
			Assert.Equal(Color.red, image.color);
			new GameObject("Other").AddComponent<Button>().Select();
			PlayerLoop.RunFrames(30);
			Assert.Equal(Color.blue, image.color);
		}
	}
}
