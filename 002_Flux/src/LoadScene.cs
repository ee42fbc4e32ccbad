/*
 * Loads the named scene in one of three ways chosen by loadAsync and showLoadingScreen: through
 * the loading screen, asynchronously with no screen, or synchronously, in which case
 * showLoadingScreen has no effect.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Level/Load Scene")]
public class LoadScene : TriggerHandler
{
    public bool loadAsync = true;
    public bool showLoadingScreen = true;
    public string sceneName = string.Empty;

    public override void HandleTrigger(GameObject other, object[] args)
    {
        if (loadAsync)
        {
            if (showLoadingScreen)
            {
                SceneManagerResource<LoadingScreen>.Instance.LoadLevel(sceneName);
            }
            else
            {
                Application.LoadLevelAsync(sceneName);
            }
        }
        else
        {
            Application.LoadLevel(sceneName);
        }
    }
}
