/*
 * A hammer weapon whose slam consumes a use and sends a delayed shockwave hopping across the
 * ground. OnSlam starts ShowSlamEffects on the hero, so the coroutine runs on the hero's component
 * and not on the weapon's. The coroutine lazily creates a hidden effect target parented to the
 * weapon, and OnDestroy removes it.
 */
using UnityEngine;
using System.Collections;

public class CatuvellauniHammerWeapon : Weapon
{
    public string hammerShockwaveEffectName = string.Empty;
    public string groundBurstSoundName = string.Empty;

    Transform tempEffectTarget = null;

    protected override void OnDestroy()
    {
        if (tempEffectTarget != null)
            Destroy(tempEffectTarget.gameObject);

        base.OnDestroy();
    }

    public override void OnSlam(HeroBrain heroBrain)
    {
        // If the base slam left uses unchanged, one use is taken here, so a slam the base left
        // free still costs one: 5 stays 5 through the base call, then ends at 4.
        int preUses = uses;
        base.OnSlam(heroBrain);
        if (uses == preUses)
            uses--;

        // shockwave based on swing dir
        heroBrain.StartCoroutine(ShowSlamEffects(heroBrain.animatedObject.right, heroBrain.animatedObject.rotation, 2.5f, 0.15f));
    }

    public IEnumerator ShowSlamEffects(Vector3 dir, Quaternion rot, float dist, float delay)
    {
        if (tempEffectTarget == null)
        {
            var gtemp = new GameObject("TempEffectTarget");
            gtemp.hideFlags = HideFlags.HideAndDontSave;
            tempEffectTarget = gtemp.transform;
            tempEffectTarget.parent = transform;
        }

        // Up to four points lie along dir from the hit effect target, at 0, 2.5, 5 and 7.5 units
        // with the values OnSlam passes, each 0.15 s apart; the first point with no ground ends
        // the chain early.
        for (int i = 0; i < 4; ++i)
        {
            var testPos = hitEffectTarget.position + dir * dist * i;
            Vector3 foundPos = Vector3.zero;
            // Casts from one unit above the point down to five units below it, and on a hit the
            // effect goes to the found position.
            if (NavUtils.Cast(testPos + Vector3.up, testPos - Vector3.up * 5f, int.MaxValue, 0.25f, out foundPos))
            {
                tempEffectTarget.position = foundPos;
                tempEffectTarget.rotation = rot;

                // When friendly fire is nonzero, the effect name with "ff" appended is used
                // instead.
                NamedActionData.CreateAllActionEffects(
                    gameObject,
                    GlobalVariables.friendlyFire == 0 ? hammerShockwaveEffectName : hammerShockwaveEffectName + "ff",
                    ActionEffectData.TriggerTime.Start,
                    tempEffectTarget,
                    false,
                    Vector3.zero,
                    Vector3.zero);
               
                // play the ground burst sound
                if (!string.IsNullOrEmpty(groundBurstSoundName))
                {
                    DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(groundBurstSoundName, transform);
                }

                yield return new WaitForSeconds(delay);
            }
            else
            {
                break;
            }
        }

        yield break;
    }
}
