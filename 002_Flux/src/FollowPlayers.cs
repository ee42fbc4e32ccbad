/*
 * Keeps the object at the average position of all players plus offset; with no players it stays
 * where it is.
 */
using UnityEngine;

public class FollowPlayers : MonoBehaviour {

    public Vector3 offset = Vector3.zero;

	// Update is called once per frame
	void Update () {
        if (AIBlackboard.Instance.Players.Count > 0)
        {
            Vector3 target = Vector3.zero;
            for (int i = 0; i < AIBlackboard.Instance.Players.Count; ++i)
            {
                target += AIBlackboard.Instance.Players[i].transform.position;
            }
            target /= (float)AIBlackboard.Instance.Players.Count;
            transform.position = target + offset;
        }
	}
}
