/*
 * Declares a static set of Send methods that take a user id string and a session Guid by
 * reference, plus up to three ints. Each method is marked Conditional on UNITY_XBOXONE and has an
 * empty body. Where that symbol is not defined at a call site, the compiler drops the whole call,
 * including evaluation of its arguments, so callers must not put side effects they depend on
 * inside the arguments. Where the symbol is defined, the call runs but does nothing, and the ref
 * Guid is never written back.
 */
using System.Diagnostics;
using System;
using UnityEngine;

namespace DataPlatform
{
    /// <summary>
    /// Holds only static methods and no state, so nothing has to be created or initialized before
    /// calling any of them.
    /// </summary>
    public class Events
    {
		/// <summary>
		/// A Conditional method must return void and may not take out parameters, so changing any
		/// of these signatures that way fails to compile while the attribute stays; ref parameters,
		/// as used here, are allowed.
		/// </summary>
		[Conditional( "UNITY_XBOXONE" )]
		public static void SendArcade1AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendArcade2AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendArcade3AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendArcade4AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendArcade5AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendArcade6AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendArcade7AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		/// <summary>
		/// The Arena, Boss and later achievement methods repeat this same three-parameter shape, so
		/// a caller can switch between them without changing its arguments.
		/// </summary>
		[Conditional( "UNITY_XBOXONE" )]
		public static void SendArena1AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendArena2AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendArena3AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		/// <summary>
		/// Guid is a struct, so passing it by ref hands over the caller's storage rather than a
		/// copy; with the empty body, the caller's session value stays as it was.
		/// </summary>
		[Conditional( "UNITY_XBOXONE" )]
		public static void SendBombAchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendBomberManAchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendBoss1AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendBoss2AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendBoss3AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendBoss5AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendBoss6AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendBoss7AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendBoss8AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendBurnAchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendCampaignAchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		/// <summary>
		/// Takes a Level int where the achievement methods take Step; the value is not read, and on
		/// builds without UNITY_XBOXONE the expression passed for it is not even evaluated.
		/// </summary>
		[Conditional( "UNITY_XBOXONE" )]
		public static void SendContinueUsed( string UserId, ref Guid PlayerSessionId, int Level )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendCounter1AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendCounter2AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendCounter3AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendDismemberHitAchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendEldestAchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		/// <summary>
		/// This is one of four methods whose only ints are Level and Wave, along with
		/// SendPlayerKilled, SendRageActivated and SendWolvesUsed; as with the rest, neither value
		/// is read.
		/// </summary>
		[Conditional( "UNITY_XBOXONE" )]
		public static void SendEnemyKilled( string UserId, ref Guid PlayerSessionId, int Level, int Wave )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendExecutioner1AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendExecutioner2AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendExplorer1AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendExplorer2AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendFastestTimeAchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendGluttonyAchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendGoldenAxeAchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendGroundSmashAchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendHighestRankAchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendHistory1AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendHistory2AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendHitStreak1AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendHitStreak2AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendHitStreak3AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendImpaler1AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendImpaler2AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendImpaler3AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendKillEnemies1AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendKillEnemies2AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendKillEnemies3AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendKillEnemies4AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendKillEnemies5AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendKnifeHitAchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		/// <summary>
		/// The only method here with no int parameter, so apart from the ref Guid it receives just
		/// a user id.
		/// </summary>
		[Conditional( "UNITY_XBOXONE" )]
		public static void SendLevelCompleteEvent( string UserId, ref Guid PlayerSessionId )
		{
		}

		/// <summary>
		/// Like SendContinueUsed, it takes Level rather than Step, and the empty body does not use
		/// the value.
		/// </summary>
		[Conditional( "UNITY_XBOXONE" )]
		public static void SendLevelLoad( string UserId, ref Guid PlayerSessionId, int Level )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendLittleBrotherAchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendLittleSisterAchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendMercyAchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendPlayerKilled( string UserId, ref Guid PlayerSessionId, int Level, int Wave )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendRageActivated( string UserId, ref Guid PlayerSessionId, int Level, int Wave )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendRageKillAchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		/// <summary>
		/// The widest signature here, with Level, Wave and Score; because the call is removed when
		/// UNITY_XBOXONE is undefined, computing Score inline in the call costs nothing on those
		/// builds.
		/// </summary>
		[Conditional( "UNITY_XBOXONE" )]
		public static void SendScoreSubmitEvent( string UserId, ref Guid PlayerSessionId, int Level, int Wave, int Score )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendTreasure1AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}

		[Conditional( "UNITY_XBOXONE" )]
		public static void SendTreasure2AchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}
		
		/// <summary>
		/// Level comes before Wave in every two-int method here, and both are plain ints, so
		/// swapped arguments still compile without a warning.
		/// </summary>
		[Conditional( "UNITY_XBOXONE" )]
		public static void SendWolvesUsed( string UserId, ref Guid PlayerSessionId, int Level, int Wave )
		{
		}

		/// <summary>
		/// Last of the Step-taking methods; as with all of them, Step is passed by value, so the
		/// caller's variable is left unchanged whatever happens inside.
		/// </summary>
		[Conditional( "UNITY_XBOXONE" )]
		public static void SendWulverAchievementEvent( string UserId, ref Guid PlayerSessionId, int Step )
		{
		}
	}
}
