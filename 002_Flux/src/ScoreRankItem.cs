/*
 * ShowRank turns swipe images on cumulatively: rank 2 shows the first two, rank 3 or more all
 * three, below 1 none; it never hides any.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreRankItem : MonoBehaviour
{
	public Image rankSwipe1;
	public Image rankSwipe2;
	public Image rankSwipe3;
	
	public void ShowRank(int rank)
	{
		if (rank >= 1)
			rankSwipe1.gameObject.SetActive(true);
		
		if (rank >= 2)
			rankSwipe2.gameObject.SetActive(true);
		
		if (rank >= 3)
			rankSwipe3.gameObject.SetActive(true);
	}
}
