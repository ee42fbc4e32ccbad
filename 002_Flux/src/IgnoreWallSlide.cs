using System;
using UnityEngine;

/// <summary>
/// Object to denote that character slides should ignore any collisions with the collider.
/// </summary>
public class IgnoreWallSlide : MonoBehaviour
{
}
