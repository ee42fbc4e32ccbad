/*
 * Counts down the remaining par time as m:ss and turns yellow under ten seconds. Once the level
 * time reaches par, or when no LevelController exists, it shows a red 0:00.
 */
using UnityEngine;

public class LevelTimer : MonoBehaviour {
	public UnityEngine.UI.Text text;

	private int lastTime = -1;

	// Use this for initialization
	void Start () {
		text.color = Color.white;
	}

	void Update()
	{
		int time = LevelController.Instance != null ?
			LevelController.Instance.ParTime - Mathf.FloorToInt(LevelController.Instance.LevelTime) : 0;

		if (LevelController.Instance != null && LevelController.Instance.LevelTime < LevelController.Instance.ParTime) {
			// The text is rebuilt only when the whole second changes; 75 seconds shows as "1:15".
			if (lastTime != time)
			{
				System.TimeSpan t = System.TimeSpan.FromSeconds(time);

				text.text = string.Format("{0}:{1:D2}", t.Minutes, t.Seconds);

				if (time < 10) {
					text.color = Color.yellow;
				}
			}
		} else if (lastTime != time) {
			text.text = "0:00";
			text.color = Color.red;
		}

		lastTime = time;
	}
}
