/// <summary>
/// VoiceOverPlayer channels, one AudioSource each (eight, indexed by value); LastChannelType
/// means "no channel".
/// </summary>
public enum VoiceOverChannelType
{
	Dialog,
	Dialog2,
	Dialog3,
	Narration,
	Narration2,
	Utterance,
	HitZinger,
	KillZinger,
	LastChannelType,
}
