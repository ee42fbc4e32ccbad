using WellFired;

// Plays sequence(s) once, on the hit that reaches the minimum hit count
public class IndestructiblePlaySequenceOnce : IndestructibleDamageListener
{
    public USSequencer[] sequences;
    private bool hasSpawned = false;                // Has the drop already spawned
    private int currentHit = 0;
    /// <summary>
    /// A value of 0 or 1 makes the very first hit play the sequences, because the count is raised
    /// before it is compared.
    /// </summary>
    public int minHits = 1;                         // Min hits before we should trigger a drop (set to zero if should be primed by default)
    
    public override void OnHit(UnityEngine.GameObject source, DamageData damageData)
    {                            
        // The count keeps rising with every hit and is never reset here.
        currentHit++;
        if (!hasSpawned && currentHit >= minHits)
        {
            for (int i = 0; i < sequences.Length; i++)
            {
                sequences[i].Play();
            }
            hasSpawned = true;
        }
    }   
}
