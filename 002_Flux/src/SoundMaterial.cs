/*
 * Marks its GameObject with a MaterialType, which defaults to Flesh.
 */
using UnityEngine;

public class SoundMaterial : MonoBehaviour
{
    public MaterialType materialType = MaterialType.Flesh;
}
