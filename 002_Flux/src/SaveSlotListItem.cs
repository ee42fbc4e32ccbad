/*
 * Fills one save slot row from a campaign session. When the session is null, it shows an empty
 * slot layout with the detail texts and delete button hidden.
 */
using System;
using UnityEngine.UI;

using UnityEngine;

public class SaveSlotListItem : MonoBehaviour
{
    public Text txtTitle;
    public Text txtComplete;
    public Text txtLastPlayed;
    public Text txtScore;
    public Button btnDelete;

    public void SetData(CampaignSession session)
    {
        if(session == null)
        {
            txtComplete.gameObject.SetActive(false);
            txtLastPlayed.gameObject.SetActive(false);
            txtScore.gameObject.SetActive(false);
			btnDelete.gameObject.SetActive(false);
			txtTitle.text = "- Empty Slot -";
			txtTitle.alignment = TextAnchor.MiddleCenter;
        }
        else
        {
			txtComplete.gameObject.SetActive(true);
			txtLastPlayed.gameObject.SetActive(true);
			txtScore.gameObject.SetActive(true);
			btnDelete.gameObject.SetActive(true);

			txtTitle.text = "Blah Campaign";
			// Progress over total levels, formatted as a percentage: 5 of 20 levels gives 0.25,
			// shown as 25.00% Complete under common cultures.
			txtComplete.text = ((float)session.progress / SingletonAssetBundle<LevelManifest>.Instance.LevelList.Count).ToString("P") + " Complete";

            // timeAtLastUpdate counts seconds since the Unix epoch in UTC.
            var time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(session.timeAtLastUpdate);
			txtLastPlayed.text = time.ToShortDateString();
			txtTitle.alignment = TextAnchor.MiddleLeft;
        }
    }
}
