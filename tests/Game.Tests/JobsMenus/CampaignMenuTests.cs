using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.JobsMenus
{
	// J05: starting a campaign from the main menu's campaign page: the session the page builds and
	// the character select scene it loads; the new-game-plus button gated by its unlock.
	public class CampaignMenuTests : IDisposable
	{
		readonly string saves;

		public CampaignMenuTests()
		{
			PlayerLoop.Reset();
			saves = MenuScene.Boot();
		}

		public void Dispose()
		{
			MenuScene.Clear(saves);
		}

		static SubMenuCampaign CampaignPage()
		{
			MenuManager menu = MenuScene.Add<MenuManager>("MainMenu");
			SubMenuCampaign page = MenuScene.Add<SubMenuCampaign>("Campaign", p => { p.parent = menu; p.newPlusUnlockId = "level_2"; }, menu.transform);
			menu.states.Add(page);
			menu.GotoState(page);
			PlayerLoop.RunFrames(2);
			return page;
		}

		[Fact]
		public void RegularCampaignAsksTheDifficultyThenLoadsCharacterSelectWithIt()
		{
			SubMenuCampaign page = CampaignPage();
			DifficultyPopup template = MenuScene.Prefab<DifficultyPopup>("Res/DifficultyPopup_Data");
			SceneManagerAssetBundle<DifficultyPopup>.GetInstanceFromPrefab(template.gameObject);

			page.btnRegular.onClick.AddListener(page.OnCampaignBtnClick);
			page.btnRegular.onClick.Invoke();
			PlayerLoop.RunFrames(5);
			SceneManagerAssetBundle<DifficultyPopup>.Instance.OnEasyClicked();

			Assert.True(PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == GlobalConstants.CharacterSelectScene, 600));
			CampaignSession session = Assert.IsType<CampaignSession>(GlobalVariables.gameSession);
			Assert.False(session.isArcade);
			Assert.Equal(GameOption.Low, session.difficulty);
			Assert.Same(UserProfilesManager.Instance.GetProfile(0), session.profile);
			Assert.Equal(FriendlyFireOption.Off, GlobalVariables.friendlyFire);
		}

		// The new-game-plus mode: refused while its unlock is locked; once unlocked, a warning
		// first, then its own character select with a session that starts from the first level.
		[Fact]
		public void NewGamePlusIsRefusedUntilUnlockedThenWarnsAndLoadsItsOwnCharacterSelect()
		{
			SubMenuCampaign page = CampaignPage();
			UserProfilesManager.Instance.GetProfile(0).SetInt("CAMPAIGN_PROGRESS", 2);
			page.OnBeastBtnClick();
			PlayerLoop.RunFrames(60);
			Assert.False(SceneManagerResource<MessagePopup>.Exists);
			Assert.Null(GlobalVariables.gameSession);

			UnlockManager.Instance.SetUnlockPref("level_1_complete", true);
			page.OnBeastBtnClick();
			PlayerLoop.RunFrames(10);
			Assert.True(SceneManagerResource<MessagePopup>.Exists);
			SceneManagerResource<MessagePopup>.Instance.OnOKButton();

			Assert.True(PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == GlobalConstants.WulverCharacterSelectScene, 600));
			CampaignSession session = Assert.IsType<CampaignSession>(GlobalVariables.gameSession);
			Assert.True(session.isBeast);
			Assert.Equal(0, session.progress);
		}
	}
}
