/*
 * Enables and plays every assigned source when the object is enabled, and stops and disables them
 * when it is disabled. Null entries are skipped.
 */
using UnityEngine;

public class SoundGroup : MonoBehaviour
{
	public AudioSource[] sources;

	public bool enabledOnStart = true;

	private void Start()
	{
		if (!enabledOnStart)
		{
			// Deactivating here runs OnDisable, which stops the sources that OnEnable started.
			base.gameObject.SetActive(false);
		}
	}

	private void OnEnable()
	{
		for (int i = 0; i < sources.Length; i++)
		{
			if (null != sources[i])
			{
				sources[i].enabled = true;
				sources[i].Play();
			}
		}
	}

	private void OnDisable()
	{
		for (int i = 0; i < sources.Length; i++)
		{
			if (null != sources[i])
			{
				sources[i].Stop();
				sources[i].enabled = false;
			}
		}
	}
}
