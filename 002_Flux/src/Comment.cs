/*
 * Holds a free-text note on a GameObject; it has no behaviour.
 */
using UnityEngine;

public class Comment : MonoBehaviour {

    public string comment = string.Empty;
}
