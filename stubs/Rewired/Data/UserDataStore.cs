// Stand-in for Rewired's UserDataStore: saved controller maps; there are no maps to load.
using UnityEngine;

namespace Rewired.Data
{
	public class UserDataStore : MonoBehaviour
	{
		public void Load()
		{
		}
	}
}
