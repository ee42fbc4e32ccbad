using System;
using System.IO;
using Game.Tests.JobsPlay;
using Steamworks;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// Analytics (J37) as the game joins it: AnalyticsManager hands events to its AnalyticsProvider;
// the Steam provider turns them into Steam stats once SteamManager has started the client.
public class AnalyticsTests : IDisposable
{
	readonly string persistent = SceneBuilder.FreshDataPath();

	public AnalyticsTests()
	{
		PlayerLoop.Reset();
		SteamAPI.Shutdown();
		Application.persistentDataPath = persistent;
	}

	public void Dispose()
	{
		SceneBuilder.CleanUp(persistent);
		SteamAPI.Shutdown();
	}

	static void Queue(AnalyticsEventType type, int levelNumber)
	{
		AnalyticsEvent evt = AnalyticsManager.CreateEvent();
		evt.eventType = type;
		evt.levelNumber = levelNumber;
		AnalyticsManager.Provider.QueueEvent(evt);
	}

	// A run as Startup begins it: Steam started through SteamManager, then AnalyticsManager.Init,
	// with the stats Steam sends back delivered on the next frames.
	void StartRun()
	{
		SteamAPI.Shutdown();
		Application.persistentDataPath = persistent;
		Assert.NotNull(SteamManager.Instance);
		Assert.True(SteamManager.Initialized);
		AnalyticsManager.Init();
		PlayerLoop.RunFrames(2);
	}

	[Fact]
	public void KillsBecomeASteamStatThatCountsOnInTheNextRun()
	{
		StartRun();
		Queue(AnalyticsEventType.EnemyKilled, 1);
		Queue(AnalyticsEventType.EnemyKilled, 1);
		Queue(AnalyticsEventType.LevelLoad, 1);
		Assert.True(AnalyticsManager.Provider.HasQueuedEvents());
		// The map screen flushes what is queued.
		AnalyticsManager.Provider.ProcessAllEvents();
		Assert.False(AnalyticsManager.Provider.HasQueuedEvents());

		PlayerLoop.Reset();
		StartRun();
		Queue(AnalyticsEventType.EnemyKilled, 2);
		AnalyticsManager.Provider.ProcessAllEvents();

		int kills;
		Assert.True(SteamUserStats.GetStat("EnemyKilled", out kills));
		Assert.Equal(3, kills);
	}

	[Fact]
	public void LocalProviderBehindAMultiProviderAppendsEachEventToTheLog()
	{
		MultiAnalyticsProvider multi = new MultiAnalyticsProvider();
		multi.providers.Add(new LocalAnalyticsProvider());
		AnalyticsProvider provider = multi;
		Directory.CreateDirectory(persistent);

		AnalyticsEvent evt = AnalyticsManager.CreateEvent();
		evt.eventType = AnalyticsEventType.LevelLoad;
		evt.levelNumber = 4;
		provider.QueueEvent(evt);

		string[] lines = File.ReadAllLines(Path.Combine(persistent, "player_event_log.txt"));
		Assert.StartsWith("New session: ", lines[1]);
		Assert.Equal("LevelLoad,4", lines[3]);
		Assert.False(provider.HasQueuedEvents());
		// The written event went back to AnalyticsManager's pool.
		Assert.Same(evt, AnalyticsManager.CreateEvent());
	}
}
