using UnityEngine;

public class TabletMapPoint : MapPointOfInterest
{
    public string noteId = string.Empty;

    public void MarkRead()
    {
        NoteManager.Instance.MarkRead(noteId);
        Singleton<UserProfilesManager>.Instance.SaveAll();

        if (unreadObject != null)
            unreadObject.SetActive(false);
    }

    protected override void Awake()
    {
        base.Awake();
        
        Note note = NoteManager.Instance.GetNote(noteId);
        if (note != null)
            label = note.title;
    }

    public override void UpdateUnlock()
    {
        unlocked = NoteManager.Instance.GetUnlocked(noteId);
        bool read = NoteManager.Instance.HasRead(noteId);

        if (unlocked && !read && unreadObject != null && !unreadObject.activeSelf)
            unreadObject.SetActive(true);
        else if (unreadObject != null && unreadObject.activeSelf)
            unreadObject.SetActive(false);
    }

    public override bool IsNew()
    {
        // If its unlocked and hasn't been read, return true
        return unlocked && !NoteManager.Instance.HasRead(noteId);

    }
}
