using System;
using UnityEngine;

/// <summary>
/// Object to denote that projectiles should ignore any collisions with the collider.
/// </summary>
public class IgnoreProjectile : MonoBehaviour
{
}
