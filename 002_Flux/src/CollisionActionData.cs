/*
 * On each collision, until maxCollisions is reached, spawns every listed effect at this transform
 * and turns it 180° about Z when the relative velocity's x is negative.
 */
using UnityEngine;

public class CollisionActionData : MonoBehaviour {

    public ActionEffectData[] effects;

    int currentCollisions = 0;
    public int maxCollisions = 1;

    void OnCollisionEnter(Collision collision)
    {
        if (currentCollisions < maxCollisions)
        {
            for (int i = 0; i < effects.Length; ++i)
            {
                ActionEffectData effectData = effects[i];

                GameObject effect = ActionEffect.CreateActionEffect(effectData, transform);

                if (effect != null)
                {
                    if (collision.relativeVelocity.x < 0)
                    {
                        effect.transform.rotation = effect.transform.rotation * Quaternion.Euler(0, 0, 180.0f);
                    }
                }
            }

            // Counts collisions, not effects; with the default of 1, only the first collision
            // spawns anything.
            ++currentCollisions;
        }
    }
}
