using System.Collections.Generic;
using UnityEngine;

//try to shuffle our values so we can reduce extreme luck
public class RandomDeck
{
    /// <summary>
    /// Holds each value from 0 to cardCount-1 once. Values are drawn in shuffled order, so every
    /// value appears once per pass.
    /// </summary>
    private List<int> nums;
    private int currentIndex;
    public bool autoReshuffle = true;
    public RandomDeck(int cardCount)
    {
        nums = new List<int>(cardCount);
        for(int i=0;i< cardCount;i++)
            nums.Add(i);
        Shuffle();
    }

    private int lastVal = -1;
    public void Shuffle()
    {
        //shuffles the values around
            for (int i = nums.Count - 1; i > 0; i--)
            {
                // Fisher-Yates shuffle. The upper bound of int Random.Range is exclusive, so i + 1
                // includes i.
                int randomIndex = Random.Range(0, i + 1);
                int temp = nums[i];
                nums[i] = nums[randomIndex];
                nums[randomIndex] = temp;
            }

            //make sure we don't get the same value from the previous deck
            if (nums.Count > 0)
            {
                if (lastVal >= 0 && lastVal == nums[0])
                {
                    // Swaps the first card with any later one (the upper bound is exclusive).
                    int index = Random.Range(1, nums.Count);
                    int temp = nums[0];
                    nums[0] = nums[index];
                    nums[index] = temp;
                }

                // Remembers the final value of this pass so the next pass does not start with it.
                lastVal = nums[nums.Count - 1];
            }

            currentIndex = 0;
    }

    public int IntValue
    {
        get
        {
            int retVal = nums[currentIndex++];
            //shuffle back if we've reached end of list
            if (autoReshuffle&&currentIndex >= nums.Count)
            {
                Shuffle();
            }
            else if(currentIndex>=nums.Count)
                currentIndex=0;
            return retVal;
        }
    }

    /// <summary>
    /// Maps the value to the range 0 to 1. For example, with 5 cards, 3 becomes 0.75. A deck of 1
    /// divides by zero.
    /// </summary>
    public float Value => (float)IntValue/(nums.Count -1);

    //returns a pseudo-random range, weighted by deck
    public float Range(float minVal, float maxVal)
    {
        return Mathf.Lerp(minVal, maxVal, Value);
    }

    //returns a pseudo-random range, weighted by deck
    public int Range(int minVal, int maxVal)
    {
        return Mathf.RoundToInt(Mathf.Lerp(minVal, maxVal, Value));
    }
}
