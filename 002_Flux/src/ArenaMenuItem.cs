/*
 * Shows one arena entry in a selection menu. A UI select event shows the title and description in
 * the selected color and sets the RawImage to white. A deselect event hides them and dims the
 * RawImage to half brightness. UpdateLock looks the arena up in LevelManifest by scene name and
 * shows or hides lockObject. IsLocked reads that object back, so it is only as current as the last
 * UpdateLock call.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ArenaMenuItem : MonoBehaviour, ISelectHandler, IDeselectHandler
{
    public string sceneName = string.Empty;

    private int startingWave = 1;

    public TextGlow title;

    public TextGlow description;

    public Button button;
    public GameObject detailPanel;

    public Color normalCol;
    public Color selectedCol;

    public GameObject lockObject;

    private bool isSelected = false;

    public void OnSelect(BaseEventData eventData)
    {
        title.gameObject.SetActive(true);
        title.target.color = selectedCol;
        description.gameObject.SetActive(true);
        description.target.color = selectedCol;
        GetComponent<RawImage>().color = Color.white;

        isSelected = true;
	}
	
	public void OnDeselect(BaseEventData eventData)
    {
        title.gameObject.SetActive(false);
        title.target.color = normalCol;
        description.gameObject.SetActive(false);
        description.target.color = normalCol;
        GetComponent<RawImage>().color = new Color(0.5f, 0.5f, 0.5f, 1f);

        isSelected = false;
    }

    public void UpdateLock()
    {
        LevelManifest.ArenaInfo arenaInfo = SingletonAssetBundle<LevelManifest>.Instance.GetArenaFromScene(sceneName);
        // Arenas missing from the manifest, or with no unlockId, are always shown unlocked.
        if(arenaInfo != null && !string.IsNullOrEmpty(arenaInfo.unlockId))
        {
            if(arenaInfo.IsLocked)
            {
                lockObject.SetActive(true);
            }
            else
            {
                lockObject.SetActive(false);
            }
        }
        else if(lockObject.activeSelf)
        {
            lockObject.SetActive(false);
        }
    }

	public bool IsLocked
	{
		get { return lockObject.activeSelf; }
	}

	void Update()
	{
	}

    void OnDisable()
    {
        // Only the texts and their colors are reset here; the RawImage keeps whatever color it
        // had.
        if(isSelected)
        {
            isSelected = false;
            title.gameObject.SetActive(false);
            title.target.color = normalCol;
            description.gameObject.SetActive(false);
            description.target.color = normalCol;
        }
    }
}
