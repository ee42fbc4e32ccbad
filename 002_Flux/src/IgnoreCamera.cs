using System;
using UnityEngine;

/// <summary>
/// Object to denote that the main camera should ignore any collisions with the collider.
/// </summary>
public class IgnoreCamera : MonoBehaviour
{
}
