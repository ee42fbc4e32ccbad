/*
 * Picks one variation at random, weighted by each entry's chance. It returns null for an empty
 * array.
 */
using System;
using UnityEngine;

[Serializable]
public class CharacterSlotVariation
{
    public string[] enabledSlots;
    public string[] disabledSlots;

    public float chance = 1.0f;

    public static CharacterSlotVariation SelectVariation(CharacterSlotVariation[] variations)
    {
        if (variations.Length > 0)
        {
            // Determine total chance
            float totalChance = 0.0f;

            for (int i = 0; i < variations.Length; ++i)
            {
                totalChance += variations[i].chance;
            }

            CharacterSlotVariation chosenVariation = null;

            // With chances 1 and 3 the total is 4. A roll of 2.5 is not below the first running
            // sum (1) but is below the second (4), so the second variation is chosen. If every
            // chance is zero, no entry is chosen and null comes back.
            float randomSelection = UnityEngine.Random.Range(0.0f, totalChance);
            float currentRange = 0;

            for (int i = 0; i < variations.Length; ++i)
            {
                currentRange += variations[i].chance;

                if (randomSelection < currentRange)
                {
                    chosenVariation = variations[i];
                    break;
                }
            }

            return chosenVariation;
        }

        return null;
    }
}
