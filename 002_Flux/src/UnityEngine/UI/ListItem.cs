/*
 * Serializable option entry whose label DropDownList displays.
 */
using System;

namespace UnityEngine.UI
{
    [Serializable]
    public class ListItem
    {
        public string label;
    }
}
