/*
 * A StateManager that calls its inherited Show once, from Start.
 */
using UnityEngine;

public class MenuManager : StateManager
{
    private void Start()
    {
        Show();
    }
}
