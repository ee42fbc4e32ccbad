/*
 * When triggered, configures the scene's LevelMessage. It turns on auto play and auto destroy and
 * copies pause time, the infinite pause flag and speed from the serialized fields.
 */
using UnityEngine;

namespace Flux
{
	[FEvent("UI/Show Level Message")]
	
	public class LevelMessageFluxEvent : FEvent
	{
		[SerializeField]
		[Tooltip("Pauses the game for this amount of time when the message displays")]
		private float _pauseTime;
		
		[SerializeField]
		[Tooltip("Pauses the game when the message is displayed until the message is explicitely unpaused")]
		private bool _infinitePause;
		
		[SerializeField]
		private string _message = string.Empty;

		[SerializeField]
		[Tooltip("A speed factor that makes the message display faster or slower")]
		private float _messageSpeed = 1f;

		public LevelMessageFluxEvent()
		{
		}
		
		protected override void OnTrigger(float timeSinceTrigger)
		{
			SceneManagerResource<LevelMessage>.Instance.autoPlay = SceneManagerResource<LevelMessage>.Instance.autoDestroy = true;
			SceneManagerResource<LevelMessage>.Instance.messagePauseTime = _pauseTime;
			SceneManagerResource<LevelMessage>.Instance.infinitePauseTime = _infinitePause;
			SceneManagerResource<LevelMessage>.Instance.messageSpeed = _messageSpeed;
			// Set last, so the other settings are already in place when the text is assigned.
			SceneManagerResource<LevelMessage>.Instance.Message = _message;
		}
	}

}
