/*
 * Static state shared by the object commands; they read primarySelection, where null means nothing
 * is selected.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ObjectCommandData
{
    public static GameObject primarySelection = null;
    public static GameObject secondarySelection = null;
    public static Action SelectionsUpdated;
    public static Vector3 cameraStartPos = Vector3.zero;
    public static float cameraStartZoom = 1f;
}
