/*
 * Four UI handlers, each loading "Level 2" through the LoadingScreen singleton with a different
 * style.
 */
using UnityEngine;

public class LoadScreenTest : MonoBehaviour
{
	public void OnLoadBlack()
    {
        SceneManagerResource<LoadingScreen>.Instance.LoadLevel("Level 2", LoadingScreen.Style.OnlyFadeBlack, 1, false, false);
    }

    public void OnLoadNoFade()
    {
        SceneManagerResource<LoadingScreen>.Instance.LoadLevel("Level 2", LoadingScreen.Style.NoFade, 1, false, false);
    }

    public void OnLoadContent()
    {
        SceneManagerResource<LoadingScreen>.Instance.LoadLevel("Level 2", LoadingScreen.Style.FadeToLoadScreen, 1, false, false);
    }

    public void OnLoadWithPrompt()
    {
        // Differs from OnLoadContent only in passing true as the first boolean argument.
        SceneManagerResource<LoadingScreen>.Instance.LoadLevel("Level 2", LoadingScreen.Style.FadeToLoadScreen, 1, true, false);
    }
}
