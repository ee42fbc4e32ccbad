using WellFired;

// Plays sequence(s) every n hits
public class IndestructiblePlaySequenceEveryN : IndestructibleDamageListener
{
    /// <summary>
    /// Each hit counts, and every sequence plays together when the count reaches hitsPerDrop.
    /// </summary>
    public USSequencer[] sequences;
    private int currentHit = 0;
    public int hitsPerDrop = 2;                     // How many hits before we should trigger a drop
    
    public override void OnHit(UnityEngine.GameObject source, DamageData damageData)
    {           
        currentHit++;
        if (currentHit >= hitsPerDrop)
        {
            for (int i = 0; i < sequences.Length; i++)
            {
                sequences[i].Play();
            }
            // Restart the count so the sequences play again after another hitsPerDrop hits, e.g.
            // on hits 2, 4 and 6 with the default of 2.
            currentHit = 0;
        }
    }    
}
