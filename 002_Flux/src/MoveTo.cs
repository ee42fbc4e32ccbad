/*
 * Tweens the target resolved by the base class, either a reference object or a player, to
 * targetPosition with iTween. useSpeed decides whether speedOrTime is passed as a speed or as a
 * duration. The destination is drawn in the editor while the object is selected.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("Melroto/Handlers/Objects/Move To")]
public class MoveTo : PlayerTargetHandler
{
    public Vector3 targetPosition = Vector3.zero;
    public bool useSpeed = false;
    public float speedOrTime = 1f;
    public iTween.EaseType easeType = iTween.EaseType.linear;

    public override void HandleTrigger(GameObject other, object[] args)
    {
        GameObject targetObj = GetTarget();
        if (targetObj != null)
        {
            Hashtable options = new Hashtable();
            options.Add("position", targetPosition);
            options.Add("easetype", easeType);
            if (useSpeed)
            {
                options.Add("speed", speedOrTime);
            }
            else
            {
                options.Add("time", speedOrTime);
            }
            iTween.MoveTo(targetObj, options);
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.white;
        // A 0.25-unit wire sphere marks the destination so it can be placed in the scene view.
        Gizmos.DrawWireSphere(targetPosition, 0.25f);
    }
}
