/*
 * Treats a Dropdown as open when its transform has more than three children.
 */
using UnityEngine;
using UnityEngine.UI;

public static class DropdownExtensions
{
    public static bool IsOpen(this Dropdown inst)
    {
        return inst.transform.childCount > 3;
    }
}
