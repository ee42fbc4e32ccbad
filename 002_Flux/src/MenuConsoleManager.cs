/*
 * Holds a reference to the menu's EventSystem, set in the Inspector.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Rewired;
using UnityEngine.UI;

public class MenuConsoleManager : MonoBehaviour
{
    public EventSystem menuEventSystem;
    
    private void Update()
    {
    }

   
}
