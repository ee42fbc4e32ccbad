/*
 * Recolors named slots of a Spine skeleton. Start resolves each slot name to a Slot once. DoUpdate
 * writes each entry's RGB, and alpha when overrideAlpha is set, on Start and in every LateUpdate
 * while updateEveryFrame is set.
 */
using UnityEngine;
using Spine;

[ExecuteInEditMode]
public class SpineSlotRecolor : MonoBehaviour
{

    [System.Serializable]
    public class SlotRecolor
    {
        [HideInInspector]
        public Slot slot;
        public string slotName = string.Empty;
        public Color color = Color.white;
        public bool overrideAlpha = true;
    }

    public SkeletonRenderer targetRenderer;

    public SlotRecolor[] recolors;
    public bool updateEveryFrame = true;

	// Use this for initialization
	void Start()
    {
        if (targetRenderer != null)
        {
            for (int i = 0; i < recolors.Length; i++)
            {
                // Slots are looked up only here, so changing slotName after Start has no effect;
                // this needs the renderer's skeleton to exist at Start.
                recolors[i].slot = targetRenderer.skeleton.FindSlot(recolors[i].slotName);
            }
        }
        DoUpdate();
	}
	
	// Update is called once per frame
	void LateUpdate()
    {
        if (updateEveryFrame)
            DoUpdate();
	}

    void DoUpdate()
    {
        if (targetRenderer != null)
        {
            for (int i = 0; i < recolors.Length; i++)
            {
                // Entries whose slot stayed null are skipped.
                if (recolors[i].slot != null)
                {
                    recolors[i].slot.R = recolors[i].color.r;
                    recolors[i].slot.G = recolors[i].color.g;
                    recolors[i].slot.B = recolors[i].color.b;

                    if (recolors[i].overrideAlpha)
                    {
                        recolors[i].slot.A = recolors[i].color.a;
                    }
                }
            }
        }
    }
}
