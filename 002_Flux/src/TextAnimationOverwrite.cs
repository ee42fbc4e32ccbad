/*
 * Holds one private method that writes "Hello" to the Unity log.
 */
using UnityEngine;

public class TextAnimationOverwrite : MonoBehaviour
{
    void printtext()
    {
        Debug.Log("Hello");
    }
}
