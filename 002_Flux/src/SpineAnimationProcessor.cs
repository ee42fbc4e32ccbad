/*
 * Strips redundant timelines from each animation of a SkeletonData and keeps the full list in
 * OneTimeTimelines. Start processes the skeleton's data at once when processOnStart is set and the
 * skeleton exists; otherwise it waits for OnReset.
 */
using UnityEngine;

public class SpineAnimationProcessor : MonoBehaviour
{
    public SkeletonAnimation skeletonAnimation;
    public bool processOnStart = true;

    void Start()
    {
        if (skeletonAnimation == null)
        {
            skeletonAnimation = GetComponent<SkeletonAnimation>();
        }

        if (processOnStart && skeletonAnimation.skeleton != null)
        {
            Process(skeletonAnimation.skeleton.Data);
        }
        else
        {
            if(skeletonAnimation != null)
            {
                skeletonAnimation.OnReset += OnReset;
            }
        }
    }

    void OnReset(SkeletonRenderer inst)
    {
        Process(skeletonAnimation.skeleton.Data);
    }

    public static void Process(Spine.SkeletonData skeletonData)
    {
        Spine.ExposedList<Spine.Animation> anims = skeletonData.Animations;
        for(int i = 0; i < anims.Count; i++)
        {
            Spine.Animation anim = anims.Items[i];
            // A non-null OneTimeTimelines marks an animation as already processed, so repeated
            // calls and resets do not strip it twice.
            if(anim.OneTimeTimelines == null)
            {
                Spine.ExposedList<Spine.Timeline> timelines = anim.Timelines;
                // Built before anything is removed, so it holds every timeline.
                Spine.ExposedList<Spine.Timeline> oneTimeTimelines = new Spine.ExposedList<Spine.Timeline>(timelines);

                int j = 0;
                while(j < timelines.Count)
                {
                    if(timelines.Items[j].IsRedundant())
                    {
                        // j does not advance after a removal, because the next timeline has
                        // shifted into slot j.
                        timelines.RemoveAt(j);
                    }
                    else
                    {
                        j++;
                    }
                }

                anim.OneTimeTimelines = oneTimeTimelines;
            }
        }
    }
}
