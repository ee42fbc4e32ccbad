/*
 * Note holds one catalog entry's display data and tags. It can load its description from a
 * localized text asset when hasExternalDescription is set and the description is still empty.
 * LoadDescription does this synchronously, while LoadDescriptionAsync returns a
 * NoteLoadAsyncOperation that the caller polls through IsDone and then reads with GetDescription.
 * Either path writes the loaded text back into the note, so later calls find a non-empty
 * description and skip loading.
 */
using UnityEngine;

public class NoteLoadAsyncOperation {
    private Note _parentNote;
    private AssetBundleUtils.AssetBundleAsyncOperation _loadOp;

    public NoteLoadAsyncOperation(Note note, AssetBundleUtils.AssetBundleAsyncOperation loadOp) {
        _parentNote = note;
        _loadOp = loadOp;
    }

    public bool IsDone {
        get {
            // A null load operation means nothing had to be loaded, so the operation counts as
            // finished at once.
            return _loadOp == null ? true : _loadOp.IsDone;
        }
    }

    public Note ParentNode {
        get {
            return _parentNote;
        }
    }

    public string GetDescription() {
        if ( _loadOp == null ) {
            return _parentNote.description;
        }

        // If the asset did not load, the note keeps its current, possibly empty, description.
        TextAsset value = _loadOp.GetAsset<TextAsset>();
        
        if ( value != null ) {
            _parentNote.description = value.text;
        }
        return _parentNote.description;
    }
}

public class Note {
    public string id = string.Empty;
    public string title = string.Empty;
    public string description = string.Empty;
    public NoteType noteType;
    public string mediaName = string.Empty;
    public string headerImageName = string.Empty;
    public string previewName = string.Empty;
    public string[] tags;
    public string unlockId = string.Empty;
    public bool showWhenLocked;
    public bool showLabelWhenLocked;
    public bool suppressUnlockedMessage;
    public string lockedSubtitle = string.Empty;
    public bool forceNotePopup;
    public string unlockedSubTitle = string.Empty;
    public string author = string.Empty;
    public bool showInMenus = true;
    public bool hasExternalDescription;
    
    public bool HasTag(string tag) {
        if ( tags != null ) {
            for ( int i = 0; i < tags.Length; i++ ) {
                // Tags match exactly and case-sensitively, and a null tag array means the note has
                // no tags.
                if ( tags[i] == tag ) {
                    return true;
                }
            }
        }
        return false;
    }

    public static bool IsImage(NoteType noteType) {
        return noteType == NoteType.ConceptArt || noteType == NoteType.LocationPhoto;
    }

    public static bool IsVideo(NoteType noteType) {
        return noteType == NoteType.LocationVideo || noteType == NoteType.Cutscene;
    }

    public NoteLoadAsyncOperation LoadDescriptionAsync() {
        if ( hasExternalDescription && string.IsNullOrEmpty(description) ) {
            // The asset path joins id and language code, so id "intro" with code "en" gives
            // "Data/note_intro_en", loaded with the extension argument ".txt".
            string code = LanguageUtils.LanguageCodes[(int)LanguageUtils.CurrentLanguage];
            return new NoteLoadAsyncOperation(this, AssetBundleUtils.LoadAssetAsync<TextAsset>("Data/note_" + id + "_" + code, ".txt"));
        }
        return new NoteLoadAsyncOperation(this, null);
    }

    /// <summary>
    /// Loads the description from the external description file.
    /// </summary>
    public string LoadDescription() {
        if ( hasExternalDescription && string.IsNullOrEmpty(description) ) {
            string code = LanguageUtils.LanguageCodes[(int)LanguageUtils.CurrentLanguage];
            TextAsset asset = AssetBundleUtils.LoadAsset<TextAsset>("Data/note_" + id + "_" + code, ".txt");
            if ( asset != null ) {
                description = asset.text;
            }
            return description;
        }
        return description;
    }
}
