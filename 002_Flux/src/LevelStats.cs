/*
 * Keeps one play session's combat and score counters and raises change events when the score or
 * either combo maximum is set to a new value. Encode and Decode move a fixed set of twelve
 * counters to and from bytes, so the two methods must list the same fields in the same order,
 * because the stream holds no field names or count.
 */
using UnityEngine;

public class LevelStats
{
  /// <summary>
  /// Raised by MaxHitCombo only when the new value differs from the stored one, and it passes the
  /// new value.
  /// </summary>
  public System.Action<int> OnHitComboUpdated;
  public System.Action<int> OnKillComboUpdated;
  /// <summary>
  /// Receives the new total and the change, so setting 1200 over 1000 passes (1200, 200).
  /// </summary>
  public System.Action<int, int> OnScoreUpdated;

  // Gameplay
  public int totalKills = 0;
  public int totalDeaths = 0;
  public int totalDamageGiven = 0;
  public int totalDamageTaken = 0;
  public int totalBlocks = 0;
  public int perfectBlocks = 0;
  public int rageModesActivated = 0;
  public int bonusScore = 0;
  public int totalThrows = 0;
  public int totalProjectiles = 0;

  public int CurrentScore {
    get {
      return totalScore;
    } set {
      if (totalScore != value) {
        int oldValue = totalScore;
        totalScore = value;
        if (OnScoreUpdated != null)
          OnScoreUpdated(totalScore, totalScore - oldValue);
      }
    }
  }

  public int MaxHitCombo {
    get {
      return maxHitCombo;
    } set {
      if (maxHitCombo != value) {
        maxHitCombo = value;
        if (OnHitComboUpdated != null)
          OnHitComboUpdated(maxHitCombo);
      }
    }
  }

  public int MaxKillCombo {
    get {
      return maxKillCombo;
    } set {
      if (maxKillCombo != value) {
        maxKillCombo = value;
        if (OnKillComboUpdated != null)
          OnKillComboUpdated(maxKillCombo);
      }
    }
  }

  // Endless stats
  public int maxWave = 0;

  private int maxHitCombo = 0;
  private int maxKillCombo = 0;
  private int totalScore = 0;
  public float playTime = 0;

  public void Reset()
  {
    // totalScore and bonusScore keep their values here, and the combo fields are cleared directly,
    // so no combo events fire.
    totalKills = totalDeaths = totalDamageGiven = totalDamageTaken = totalBlocks = perfectBlocks = rageModesActivated = totalThrows = totalProjectiles = 0;
    maxHitCombo = maxKillCombo = 0;
    maxWave = 0;
    playTime = 0;
  }

  /// <summary>
  /// Writes twelve Int32 values, 48 bytes of data, from the score through the two combo maxima;
  /// maxWave, bonusScore and playTime are not written.
  /// </summary>
  public byte[] Encode()
  {
    System.IO.MemoryStream stream = new System.IO.MemoryStream(32);
    System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream);

    writer.Write(totalScore);
    writer.Write(totalKills);
    writer.Write(totalDeaths);
    writer.Write(totalDamageGiven);
    writer.Write(totalDamageTaken);
    writer.Write(totalBlocks);
    writer.Write(perfectBlocks);
    writer.Write(rageModesActivated);
    writer.Write(totalThrows);
    writer.Write(totalProjectiles);
    writer.Write(maxHitCombo);
    writer.Write(maxKillCombo);

    byte[] result = stream.GetBuffer();
    writer.Close();
    return result;
  }

  /// <summary>
  /// Reads the values back into the backing fields in Encode's order, so no change events fire; a
  /// buffer shorter than 48 bytes makes ReadInt32 throw EndOfStreamException.
  /// </summary>
  public void Decode( byte[] buffer )
  {
    System.IO.MemoryStream stream = new System.IO.MemoryStream( buffer );
    System.IO.BinaryReader reader = new System.IO.BinaryReader( stream );

    totalScore = reader.ReadInt32();
    totalKills = reader.ReadInt32();
    totalDeaths = reader.ReadInt32();
    totalDamageGiven = reader.ReadInt32();
    totalDamageTaken = reader.ReadInt32();
    totalBlocks = reader.ReadInt32();
    perfectBlocks = reader.ReadInt32();
    rageModesActivated = reader.ReadInt32();
    totalThrows = reader.ReadInt32();
    totalProjectiles = reader.ReadInt32();
    maxHitCombo = reader.ReadInt32();
    maxKillCombo = reader.ReadInt32();

    reader.Close();
  }
}
