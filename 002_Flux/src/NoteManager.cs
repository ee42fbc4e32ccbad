/*
 * Singleton that loads note definitions from a JSON array, turns their phrase keys into translated
 * text, and answers which notes exist, which are unlocked and which have been read. Instance
 * creates the manager on first access and fills it from a text asset through Init; Init can also
 * be called directly, and it clears and rebuilds the list each time. Unlock state comes from
 * UnlockManager, read flags are booleans in UnlockManager's profile, and UnlockManager's unlock
 * event is passed on as OnNote for the first note that matches.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class NoteManager
{
    /// <summary>
    /// Raised from OnUnlocked with the first note whose unlockId matches the unlock.
    /// </summary>
    public event Action<Note> OnNote;

    /// <summary>
    /// Prefix for the profile key of a note's read flag; note id n1 is stored under __READ_n1.
    /// </summary>
    public const string ReadPrefix = "__READ_";

    private System.Collections.Generic.List<Note> notes = new System.Collections.Generic.List<Note>();

    private static NoteManager inst =  null;

    /// <summary>
    /// Initializes a new instance of the NoteManager class; is protected 
    /// so use Instance to create or retreive the singleton
    /// </summary>
    protected NoteManager()
    {
        // Each NoteManager that is constructed subscribes itself to UnlockManager's unlock events.
        UnlockManager.Instance.OnUnlocked += OnUnlocked;
    }

    /// <summary>
    /// Instance; if no instance exists will create a new one and
    /// load the notes from the notes data asset.
    /// </summary>
    public static NoteManager Instance 
    {
        get 
        {         
            // inst is assigned before Init runs, so Init fills this same instance rather than
            // making a second one; if the asset is not found, the manager stays empty.
            if(inst == null)
            {
                inst = new NoteManager();
                TextAsset text = AssetBundleUtils.LoadAsset<TextAsset>(ResourceName, ".txt");
                if(text != null)
                {
                    NoteManager.Init(text.text);
                }
            }
            
            return inst;
        }
    }

    public static string ResourceName {
        get {
            // Concatenates to Data/LOC_notes, which Instance loads with a .txt extension.
            return "Data/"+"LOC_"+ "notes";
        }
    }

    public static void Init(string text)
    {    
        if(inst == null)
        {
            inst = new NoteManager();
        }
        
        inst.notes.Clear();


        // The text must be a JSON array of objects. Each object's ID, Title and Type entries are
        // read with the indexer and must be present as strings, since a missing key throws
        // KeyNotFoundException; all other keys are optional.
        var json = MiniJSON.Json.Deserialize(text) as List<object>;

        foreach(var jsonNode in json)
        {
            var subNode = (Dictionary<string, object>)jsonNode;
            Note note = new Note();
            note.id = (string)subNode["ID"];

            string key = string.Empty;
            PhraseID phraseID = PhraseID.biomeDeploymentMission;
            // With a Description key, its value becomes the phrase key, and HasExternalDescription
            // decides whether the text is read from elsewhere; the flag defaults to false.
            if(subNode.ContainsKey("Description"))
            {
                key = (string)subNode["Description"];
                phraseID = PhraseID.biomeDeploymentMission;
                if(subNode.ContainsKey("HasExternalDescription"))
                {
                    note.hasExternalDescription = (bool)subNode["HasExternalDescription"];
                }
                else
                {
                    note.hasExternalDescription = false;
                }
            }
            else
            {
                // This empty value is replaced by the branch below, because the flag is false
                // here.
                note.description = string.Empty;
                note.hasExternalDescription = false;
            }

            if(note.hasExternalDescription)
            {
                //We are reading from a text file
                note.description = string.Empty;
            }
            else if(EnumHelpers<PhraseID>.TryConvert(key, out phraseID))
            {
                note.description = LanguageUtils.GetTranslation(phraseID);
            }
            else
            {
                note.description = "*"+key;
            }
            
            // Title follows the same translate-or-asterisk rule as the description, as do both
            // subtitles below when they are present.
            key = (string)subNode["Title"];
            if(EnumHelpers<PhraseID>.TryConvert(key, out phraseID))
            {
                note.title = LanguageUtils.GetTranslation(phraseID);
            }
            else
            {
                note.title = "*"+key;
            }

            if(subNode.ContainsKey("LockedSubtitle"))
            {
                key = (string)subNode["LockedSubtitle"];
                if(EnumHelpers<PhraseID>.TryConvert(key, out phraseID))
                {
                    note.lockedSubtitle = LanguageUtils.GetTranslation(phraseID);
                }
                else
                {
                    note.lockedSubtitle = "*"+key;
                }
            }

            if(subNode.ContainsKey("UnlockedSubtitle"))
            {
                key = (string)subNode["UnlockedSubtitle"];
                if(EnumHelpers<PhraseID>.TryConvert(key, out phraseID))
                {
                    note.unlockedSubTitle = LanguageUtils.GetTranslation(phraseID);
                }
                else
                {
                    note.unlockedSubTitle = "*"+key;
                }
            }

            if(subNode.ContainsKey("Author"))
            {
                note.author = (string)subNode["Author"];
            }
            else
            {
                note.author = string.Empty;
            }
            
            // An unknown type name is logged, and the note falls back to the Tablet type rather
            // than being skipped.
            string noteTypeStr = (string)subNode["Type"];          
            if(EnumHelpers<NoteType>.TryConvert(noteTypeStr, out note.noteType))
            {
            }
            else
            {
                Debug.LogError("Failed to read note type "+noteTypeStr+" for note "+note.id);
                note.noteType = NoteType.Tablet;
            }
            if(subNode.ContainsKey("UnlockID"))
            {
                note.unlockId = (string)subNode["UnlockID"];
            }
            
            if(subNode.ContainsKey("MediaName"))
            {
                note.mediaName = (string)subNode["MediaName"];
            }
            if(subNode.ContainsKey("PreviewName"))
            {
                note.previewName = (string)subNode["PreviewName"];
            }
            if(subNode.ContainsKey("HeaderImageName"))
            {
                note.headerImageName = (string)subNode["HeaderImageName"];
            }

            if(subNode.ContainsKey("ShowInMenus"))
            {
                note.showInMenus = (bool)subNode["ShowInMenus"];
            }

            if(subNode.ContainsKey("ShowWhenLocked"))
            {
                note.showWhenLocked = (bool)subNode["ShowWhenLocked"];
            }

            if(subNode.ContainsKey("ShowLabelWhenLocked"))
            {
                note.showLabelWhenLocked = (bool)subNode["ShowLabelWhenLocked"];
            }

            if(subNode.ContainsKey("SuppressUnlockedMessage"))
            {
                note.suppressUnlockedMessage = (bool)subNode["SuppressUnlockedMessage"];
            }

            if(subNode.ContainsKey("ForceNotePopup"))
            {
                note.forceNotePopup = (bool)subNode["ForceNotePopup"];
            }

            if(subNode.ContainsKey("Tags"))
            {
                // Splits on commas without trimming, so a,b gives a and b, but a, b gives a and a
                // b with a leading space.
                note.tags = ((string) subNode["Tags"]).Split(',' );
            }
            
            inst.notes.Add(note);
        }
    }

    /// <summary>
    /// Gets a Note by its string id
    /// </summary>
    /// <param name="id">Id.</param>
    public Note GetNote(string id)
    {
        // Returns the first note with the given id, or null if none matches.
        for(int i = 0; i < notes.Count; i++)
        {
            if(notes[i].id == id)
            {
                return notes[i];
            }
        }
        return null;
    }
    
    public List<Note> GetNoteList() {
        // Returns the stored list itself, so any change the caller makes changes the manager's
        // notes.
        return notes;
    }
    
    /// <summary>
    /// Gets all notes of the specified type
    /// </summary>
    /// <returns>The note.</returns>
    /// <param name="noteType">Note type.</param>
    public List<Note> GetNoteList(NoteType noteType, bool returnHiddenNotes = false) {
        List<Note> result = new List<Note>();
        for(int i = 0; i < notes.Count; i++)
        {
            if(notes[i].noteType == noteType)
            {
                // A note of the type is kept when hidden notes are requested, when it is shown
                // while locked, or when it is unlocked.
                if(returnHiddenNotes || notes[i].showWhenLocked || GetUnlocked(notes[i].id))
                {
                    result.Add(notes[i]);
                }
            }
        }
        return result;
    }
        
    /// <summary>
    /// Is the note with the specified note id unlocked
    /// </summary>
    public bool GetUnlocked(string id) {
        for(int i = 0; i < notes.Count; i++)
        {
            if(notes[i].id == id)
            {
                // A note without an unlockId counts as unlocked; an id that matches no note
                // returns false.
                if(string.IsNullOrEmpty(notes[i].unlockId))
                {
                    return true;
                }
                return !UnlockManager.Instance.IsLocked( notes[i].unlockId );
            }
        }

        return false;
    }
    
    /// <summary>
    /// Has the note with the specified note id been read by the user at all
    /// </summary>
    public bool HasRead(string id) {
        // Without a profile, nothing counts as read and MarkRead stores nothing.
        if(UnlockManager.Instance.Profile == null) {
            return false;
        }
        return UnlockManager.Instance.Profile.GetBool(ReadPrefix + id, false);
    }
    
    public void MarkRead(string id) {
        if(UnlockManager.Instance.Profile != null) {
            UnlockManager.Instance.Profile.SetBool(ReadPrefix + id, true);
        }
    }

    private void OnUnlocked(string unlockId)
    {
        for(int i = 0; i < notes.Count; i++)
        {
            if (notes[i].unlockId == unlockId)
            {
                // Unlocking a History note adds one to both history achievement counters for every
                // player that has an AchievementManager.
                if(notes[i].noteType == NoteType.History && LevelController.Instance != null) {
                    for(int j = 0; j < LevelController.Instance.PlayerCount; j++)
                    {
                        AchievementManager am = AchievementManager.GetInstance(LevelController.Instance.players[j].userProfile);    
                        if (am != null)
                        {
                            am.IncrementCount("history_1");
                            am.IncrementCount( "history_2" );
                        }
                    }
                }
                if(OnNote != null)
                {
                    OnNote.Invoke(notes[i]);
                }
                // Stops at the first match, so if several notes share an unlockId, only the first
                // raises OnNote.
                break;
            }
        }
    }
}
