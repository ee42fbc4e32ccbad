using UnityEngine;
using PathologicalGames;

public class ShadowSetupHelper : MonoBehaviour {

		/// <summary>
		/// Held for reference only; nothing reads it in this class.
		/// </summary>
		public Material shadowMaterial;
		
		// Update is called once per frame
		void Update () {
		}
}
