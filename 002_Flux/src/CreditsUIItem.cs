/*
 * Shows or hides a credits entry's role text together with its role bars. Visibility is read from
 * the text alone, so the bars follow only through the setter.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreditsUIItem : MonoBehaviour
{
    public Text roleTxt;
    public GameObject roleBars;
    public Text nameTxt;
    public GameObject nameBars;

    public bool RoleVisible
    {
        get { return roleTxt.gameObject.activeSelf; }
        set
        {
            if(value != roleTxt.gameObject.activeSelf)
            {
                roleTxt.gameObject.SetActive(value);
                roleBars.SetActive(value);
            }
        }
    }

}
