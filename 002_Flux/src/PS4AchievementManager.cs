/*
 * An AchievementManager subclass that declares no members of its own.
 */
using UnityEngine;

public class PS4AchievementManager : AchievementManager
{

}
