/*
 * Forwards attack phase calls to the assigned hero brain, ignoring them when unset.
 */
using UnityEngine;

public class HeroEventProxy : MonoBehaviour {
	[HideInInspector]
	public HeroBrain brain;
	public void SetAttackPhase (int n) {
		if (brain != null) {
			brain.SetAttackPhase (n);
		}
	}
}
