/*
 * At start, activates target if the running platform is in the list; it never deactivates it.
 */
using UnityEngine;

public class ActiveByPlatform : MonoBehaviour 
{
	public RuntimePlatform[] platforms;

	public GameObject target;

	void Start()
	{
		for( int i = 0; i < platforms.Length; ++i )
		{
			if( platforms[i] == Application.platform )
			{
				target.SetActive( true );
				break;
			}
		}
	}
}
