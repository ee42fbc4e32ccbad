/*
 * Console command that prints the selected enemy's current attack: its name, whether its animation
 * is playing, and the animation time scale. Charged attacks also show the charge time over the
 * charge duration. When the enemy has no current attack, nothing is printed.
 */
using LunarPlugin;
using System.Text;

[CCommand("print_enemy_attack_info", Description = "Prints the current attack data info for the selected enemy.")]
public class Cmd_PrintEnemyAttackInfo : CPlayModeCommand
{
    public void Execute()
    {
        if (ObjectCommandData.primarySelection == null)
        {
            PrintError("No object currently selected.");
            return;
        }

        EnemyBrain enemy = ObjectCommandData.primarySelection.GetComponent<EnemyBrain>();
        if (enemy == null)
        {
            PrintError("Selected object is not an enemy.");
            return;
        }

        EnemyBrain.AttackActionData attackData = enemy.CurrentAttackData;
        if (attackData != null)
        {
            StringBuilder info = new StringBuilder();
            info.Append(attackData.name);
            info.Append(" isPlaying=");
            info.Append(enemy.enemyAnimation.IsPlaying(attackData.animName));
            info.Append(" timescale=");
            info.Append(enemy.enemyAnimation.TimeScale);

            // Example: chargeTime 0.5 with chargeDuration 2 appends " (charged,
            // chargeTime=0.5/2)".
            if (attackData.charged)
            {
                info.Append(" (charged, chargeTime=");
                info.Append(attackData.chargeTime);
                info.Append("/");
                info.Append(attackData.chargeDuration);
                info.Append(")");
            }

            // The whole report is built first and printed as a single indented line.
            PrintIndent(info.ToString());
        }
    }
}
