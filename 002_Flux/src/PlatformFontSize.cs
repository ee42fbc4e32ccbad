/*
 * Sets a Text's font size per runtime platform from an inspector list, applied on every enable and
 * whenever TriggerTranslationUpdate is called. Awake records the starting size, which is restored
 * instead for Japanese. The first setting matching Application.platform wins; with none matching,
 * the size stays as it is.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlatformFontSize : MonoBehaviour {
	[System.Serializable]
	public class PlatformSetting {
		public RuntimePlatform platform = RuntimePlatform.WindowsPlayer;
		public int fontSize = 24;
	}
	
	public PlatformSetting[] settings;
	public Text text;
	private int defaultFontSize = 0;

	// Use this for initialization
	void Awake () {
		if(text == null) {
			text = GetComponent<Text>();
		}
		
		if(text != null) {
			defaultFontSize = text.fontSize;
		}
	}
	
	private bool LanguageSupportsFontResizing(SystemLanguage language) {
		switch(language) {
		case SystemLanguage.Japanese:
			return false;
		}

		return true;
	}
	
	public void TriggerTranslationUpdate() {
		if(text != null) {
			if(!LanguageSupportsFontResizing(LanguageUtils.CurrentLanguage)) {
				text.fontSize = defaultFontSize;
				return;
			}

			for(int i = 0; i < settings.Length; i++) {
				if(settings[i].platform == Application.platform) {
					text.fontSize = settings[i].fontSize;
					break;
				}
			}
		}
	}
	
	void OnEnable() {
		TriggerTranslationUpdate();
	}
}
