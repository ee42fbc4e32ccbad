/*
 * Stops voice-over playback on a chosen group of channels when the sequencer fires this event.
 * Dialog stops the three dialog channels, Narrative stops the two narration channels, and All
 * stops all five. Nothing runs while the event plays or stops, and Update resets Duration to -1 on
 * every call.
 */
using UnityEngine;
using WellFired;

[USequencerEvent("Audio/Stop Voice Over Channel")]
[USequencerFriendlyName("Stop Voice Over Channel")]
public class StopVoiceOverChannelSequenceEvent : USEventBase
{
    public enum ChannelType
    {
        Dialog,
        Narrative,
        All
    }

    /// <summary>
    /// Defaults to All, so an event left unconfigured stops every channel handled below.
    /// </summary>
    public ChannelType channelType = ChannelType.All;

    public void Update()
    {
        Duration = -1;
    }

    public override void FireEvent()
    {
        // If no player instance exists, no channel is stopped and firing has no effect.
        if (VoiceOverPlayer.Instance != null)
        {
            switch (channelType)
            {
                case ChannelType.Dialog:
                    VoiceOverPlayer.Instance.Stop(VoiceOverChannelType.Dialog);
                    VoiceOverPlayer.Instance.Stop(VoiceOverChannelType.Dialog2);
                    VoiceOverPlayer.Instance.Stop(VoiceOverChannelType.Dialog3);
                    break;
                case ChannelType.Narrative:
                    VoiceOverPlayer.Instance.Stop(VoiceOverChannelType.Narration);
                    VoiceOverPlayer.Instance.Stop(VoiceOverChannelType.Narration2);
                    break;
                // All stops both groups above, five channels in total.
                case ChannelType.All:
                    VoiceOverPlayer.Instance.Stop(VoiceOverChannelType.Dialog);
                    VoiceOverPlayer.Instance.Stop(VoiceOverChannelType.Dialog2);
                    VoiceOverPlayer.Instance.Stop(VoiceOverChannelType.Dialog3);
                    VoiceOverPlayer.Instance.Stop(VoiceOverChannelType.Narration);
                    VoiceOverPlayer.Instance.Stop(VoiceOverChannelType.Narration2);
                    break;
            }
        }
    }

    public override void ProcessEvent(float deltaTime)
    {
    }

    public override void StopEvent()
    {
    }
}
