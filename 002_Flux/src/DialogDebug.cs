/*
 * On-screen debug buttons that drive the scene's DialogSystem: play "SampleTest", hide the dialog,
 * or advance one line; the Reset button also calls Hide.
 */
using UnityEngine;

public class DialogDebug : MonoBehaviour
{
    private void OnGUI()
    {
        if (GUILayout.Button("PlayDialog"))
        {
            SceneManagerResource<DialogSystem>.Instance.PlayDialog("SampleTest", null, true);
        }

        if (GUILayout.Button("Hide"))
        {
            SceneManagerResource<DialogSystem>.Instance.Hide();
        }

        if (GUILayout.Button("Reset"))
        {
            SceneManagerResource<DialogSystem>.Instance.Hide();
        }

        if (GUILayout.Button("Next"))
        {
            SceneManagerResource<DialogSystem>.Instance.IncrementLine();
        }
    }
}
