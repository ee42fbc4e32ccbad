using UnityEngine;
// This script is a simple class to modify Destructible objects or Enemy objects to provide a specific target for throw attacks.
public class ThrowDamageTarget : MonoBehaviour 
{
}
