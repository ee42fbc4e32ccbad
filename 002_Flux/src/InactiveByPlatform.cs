/*
 * At start, deactivates target if the running platform matches any entry in platforms; otherwise
 * it is left untouched.
 */
using UnityEngine;

public class InactiveByPlatform : MonoBehaviour
{
    public RuntimePlatform[] platforms;
    public GameObject target;

    void Start()
    {
        for (int i = 0; i < platforms.Length; ++i)
        {
            if (platforms[i] == Application.platform)
            {
                target.SetActive(false);
                break;
            }
        }
    }
}
