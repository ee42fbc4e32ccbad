using UnityEngine;

/// <summary>
/// Create and update a message based on the wave number and action type
/// </summary>

public class WaveCompleteMessage : SplashMessage<WaveCompleteMessage>
{    
	public tk2dTextMesh waveNumberText;

    private int waveNumber;
    /// <summary>
    /// The setter also writes the number to waveNumberText, so that text mesh must be assigned
    /// before the first assignment.
    /// </summary>
    public int WaveNumber { 
        get { return waveNumber; } 
        set { waveNumber = value; waveNumberText.text = value.ToString(); }   
    }

    protected override void Start()
    {
		base.Start();
    }    
}
