/*
 * Holds the detail object that created it, pointing back from a separate object.
 */
using UnityEngine;

public class EnvironmentDetailController : MonoBehaviour
{
	public EnvironmentDetailObject detailObject;
}
