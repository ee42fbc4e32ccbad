using UnityEngine;
using System.Collections.Generic;

public class LightningDefinition : ScriptableObject {
	public string id = string.Empty;
	public AnimationCurve curve;
	
	/// <summary>
	/// Kept serialized so old asset data is not lost; soundTriggers is the visible list.
	/// </summary>
	[HideInInspector] //List is a leftover from conversion to ScriptableObject, need to keep it around cause it is serialized, shouldn't be a problem after a commit
	public List<SoundTrigger> soundList = new List<SoundTrigger>();
	
	public SoundTrigger[] soundTriggers;
	
	[System.Serializable]
	public class SoundTrigger {
		/// <summary>
		/// Time at which the named sound fires, read against the curve.
		/// </summary>
		public float time;
		public string soundName = string.Empty;
	}
}
