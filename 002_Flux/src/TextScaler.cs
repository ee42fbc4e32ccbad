/*
 * Sets a Text's font size between minFontSize and maxFontSize by where its character count falls
 * between minCharCount and maxCharCount, at Start and, if updateEveryFrame is set, each frame.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(Text))]
public class TextScaler : MonoBehaviour
{
    public int minFontSize = 10, maxFontSize = 20;
    public int minCharCount = 100;
	public bool updateEveryFrame;
	public int maxCharCount;

	Text text;
	
    void Start()
    {
        text = GetComponent<Text>();
        UpdateFont();
    }
    
    void Update()
    {
		if(updateEveryFrame) {
	        UpdateFont();
		}
    }
    
    void UpdateFont()
    {
		// With 100 and 300 as bounds, 200 characters give 0.5; Mathf.Lerp clamps, so counts
		// outside the bounds get the end sizes.
		float lerp = (float)(text.text.Length - minCharCount) / (float)(maxCharCount - minCharCount);
		int size = UnityEngine.Mathf.RoundToInt(UnityEngine.Mathf.Lerp(minFontSize, maxFontSize, lerp));
		text.fontSize = size;
    }
}
