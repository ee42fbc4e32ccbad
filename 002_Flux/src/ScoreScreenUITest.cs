/*
 * Builds a random score screen for two players and hands it to the linked ScoreScreenUI once, at
 * Start, so the screen can be viewed without playing a level. Six bonus templates carry a label,
 * and the first two also carry a formatter for the value. Each player gets its own BonusData built
 * from every template, in the same order. Each one is given a random value and a function that
 * maps that value to a larger number.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ScoreScreenUITest : MonoBehaviour
{
    /// <summary>
    /// Must be assigned in the Inspector; Start calls SetData on it with no null check.
    /// </summary>
    public ScoreScreenUI scoreScreenUI;

    void Start()
    {
        // The "N0" format adds group separators and drops decimals, so 1234 shows as "1,234/100%"
        // under an English culture.
        ScoreScreenUI.ScoreScreenData.BonusData energyBonus = new ScoreScreenUI.ScoreScreenData.BonusData("Energy Bonus:", (val)=> { return string.Format("{0:N0}/100%", val); });
        ScoreScreenUI.ScoreScreenData.BonusData timeBonus = new ScoreScreenUI.ScoreScreenData.BonusData("Time Bonus:", (val) => { return string.Format("{0:N0}/67", val); });
        ScoreScreenUI.ScoreScreenData.BonusData lifeBonus = new ScoreScreenUI.ScoreScreenData.BonusData("Life Bonus 1000x:");
        ScoreScreenUI.ScoreScreenData.BonusData hitComboBonus = new ScoreScreenUI.ScoreScreenData.BonusData("Hit Combo 100x:");
        ScoreScreenUI.ScoreScreenData.BonusData killStreakBonus = new ScoreScreenUI.ScoreScreenData.BonusData("Kill Streak 1000x:");
        ScoreScreenUI.ScoreScreenData.BonusData wolfBonus = new ScoreScreenUI.ScoreScreenData.BonusData("Wolf Bonus 1000x:");

        // Only two of these three names are drawn per run, and the same name can be picked for
        // both players.
        List<string> chars = new List<string>() {"Caradoc", "Brennus", "Guinevere" };
        ScoreScreenUI.ScoreScreenData testData = new ScoreScreenUI.ScoreScreenData();
        testData.levelName = "VILLAGE OF DOOM";
        testData.playerData = new List<ScoreScreenUI.ScoreScreenData.PlayerData>();
        for (int i = 0; i < 2; i++)
        {
            ScoreScreenUI.ScoreScreenData.PlayerData player = new ScoreScreenUI.ScoreScreenData.PlayerData();
            testData.playerData.Add(player);
            // This is the float overload, so the base score is a fractional value from 0 up to
            // 1000.
            player.baseScore = UnityEngine.Random.Range(0, 1000f);
            // The integer overload excludes its upper bound, giving an index of 0, 1 or 2.
            player.character = chars[UnityEngine.Random.RandomRange(0, chars.Count)];
            player.bonusData = new List<ScoreScreenUI.ScoreScreenData.BonusData>();

            ScoreScreenUI.ScoreScreenData.BonusData bonusMult = null;
            bonusMult = new ScoreScreenUI.ScoreScreenData.BonusData(energyBonus);
            // The integer Range excludes the maximum, so the energy value is 0 to 55, and the
            // lambda maps a value of 12 to 1200.
            bonusMult.SetData(UnityEngine.Random.Range(0, 56), (val)=> { return val * 100; });
            player.bonusData.Add(bonusMult);

            bonusMult = new ScoreScreenUI.ScoreScreenData.BonusData(timeBonus);
            bonusMult.SetData(UnityEngine.Random.Range(0, 39), (val) => { return val * 100; });
            player.bonusData.Add(bonusMult);

            bonusMult = new ScoreScreenUI.ScoreScreenData.BonusData(lifeBonus);
            bonusMult.SetData(UnityEngine.Random.Range(0, 3), (val) => { return val * 100; });
            player.bonusData.Add(bonusMult);

            bonusMult = new ScoreScreenUI.ScoreScreenData.BonusData(hitComboBonus);
            bonusMult.SetData(UnityEngine.Random.Range(0, 20), (val) => { return val * 100; });
            player.bonusData.Add(bonusMult);

            bonusMult = new ScoreScreenUI.ScoreScreenData.BonusData(killStreakBonus);
            // The kill streak and wolf entries use a 1000 multiplier instead of 100, so a streak
            // of 7 maps to 7000.
            bonusMult.SetData(UnityEngine.Random.Range(0, 50), (val) => { return val * 1000; });
            player.bonusData.Add(bonusMult);

            bonusMult = new ScoreScreenUI.ScoreScreenData.BonusData(wolfBonus);
            bonusMult.SetData(UnityEngine.Random.Range(0, 3), (val) => { return val * 1000; });
            player.bonusData.Add(bonusMult);
        }

        scoreScreenUI.SetData(testData);
    }
}
