/*
 * A component with no fields and no behaviour beyond an empty constructor.
 */
using UnityEngine;

public class SequencerState : MonoBehaviour
{
	public SequencerState()
	{

	}
}
