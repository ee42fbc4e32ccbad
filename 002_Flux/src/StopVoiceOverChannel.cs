/*
 * Stops a group of voice-over channels when the handler runs, chosen by channelType. Dialog stops
 * the three dialog channels, Narrative stops the two narration channels, and All stops all five.
 */
using UnityEngine;

/// <summary>
/// Stop Listener.
/// </summary>
[AddComponentMenu("Melroto/Handlers/Audio/Stop Voice Over Channels")]
public class StopVoiceOverChannel : TriggerHandler
{
    /// <summary>
    /// Voice over channels to stop.
    /// </summary>
    public ChannelType channelType = ChannelType.All;

    /// <summary>
    /// Each value names a group of voice-over channels to stop; the channelType field defaults to
    /// All.
    /// </summary>
    public enum ChannelType { Dialog, Narrative, All};

    /// <summary>
    /// Override this method to process the trigger.
    /// </summary>
    public override void HandleTrigger(GameObject other, object[] args)
    {
        // With no voice-over player instance, the handler does nothing.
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

                // All makes the same five Stop calls as the Dialog and Narrative cases combined,
                // in that order.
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
}
