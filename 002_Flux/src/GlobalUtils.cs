/*
 * Static helpers that push player settings into the audio, scenery and sprite systems, load pickup
 * and debris prefabs from Resources, score hit and kill streaks, and step through the character
 * roster. LoadSettingsFromProfile is the main entry point: it copies stored values into
 * GlobalVariables, applies volumes, picks a language, reloads localized text and broadcasts the
 * change to canvases. IsDeviceLost and ForceRebuildSprites share the small render texture kept in
 * GlobalVariables.deviceLostRTT; the first creates and watches it, and the second rebuilds sprites
 * and skeletons and then recreates it. Character stepping treats the enum as two separate loops:
 * normal characters before LastNormalCharacter and wulver characters after it.
 */
using UnityEngine;
using System.Collections.Generic;


public static class GlobalUtils
{
    /// <summary>
    /// Copies the stored volumes from GlobalVariables into the audio system. Music goes both to the
    /// saved setting and to the playlist master, the mixer is held at full, and the SFX, ENV and UI
    /// buses all share the sfx volume.
    /// </summary>
    public static void UpdateVolumes()
    {
        DarkTonic.MasterAudio.PersistentAudioSettings.MusicVolume = GlobalVariables.musicVolume;
        DarkTonic.MasterAudio.MasterAudio.PlaylistMasterVolume = GlobalVariables.musicVolume;
        DarkTonic.MasterAudio.PersistentAudioSettings.MixerVolume = 1.0f;

        DarkTonic.MasterAudio.MasterAudio.SetBusVolumeByName("SFX", GlobalVariables.sfxVolume);
        DarkTonic.MasterAudio.MasterAudio.SetBusVolumeByName("ENV", GlobalVariables.sfxVolume);
        DarkTonic.MasterAudio.MasterAudio.SetBusVolumeByName("UI", GlobalVariables.sfxVolume);

        // Voice volume is applied only when a voice player exists at the time of the call.
        if (VoiceOverPlayer.Instance != null)
        {
            VoiceOverPlayer.Instance.Volume = GlobalVariables.voiceVolume;
        }
    }
    /// <summary>
    /// Asks each scenery detail controller found in the loaded scenes to re-apply its detail
    /// through its detailObject.
    /// </summary>
    public static void UpdateEnvironmentDetail()
    {
        // FindObjectsOfType returns only active objects, so inactive scenery is not updated by
        // this call.
        EnvironmentDetailController[] allEnvironmentDetail = GameObject.FindObjectsOfType(typeof(EnvironmentDetailController)) as EnvironmentDetailController[];

        if (allEnvironmentDetail != null)
        {
            for (int i = 0; i < allEnvironmentDetail.Length; ++i)
            {
                allEnvironmentDetail[i].detailObject.UpdateDetail();
            }
        }
    }

    /// <summary>
    /// For each active Spine skeleton, resets in this order: the sprite collection's platform data
    /// and the data asset, then the renderer, then any color controller. The renderer's reset
    /// therefore runs after its shared data has been reset.
    /// </summary>
    public static void UpdateTextureDetail()
    {
        SkeletonRenderer[] allSkeletons = GameObject.FindObjectsOfType(typeof(SkeletonRenderer)) as SkeletonRenderer[];

        if (allSkeletons != null)
        {
            for (int i = 0; i < allSkeletons.Length; ++i)
            {
                // Skeletons without a data asset still get the renderer and color resets below.
                if (allSkeletons[i].skeletonDataAsset != null)
                {
                    allSkeletons[i].skeletonDataAsset.spriteCollection.ResetPlatformData();
                    allSkeletons[i].skeletonDataAsset.Reset();
                }

                allSkeletons[i].Reset();

                SpineColorController spineColor = allSkeletons[i].GetComponent<SpineColorController>();

                if (spineColor != null)
                {
                    spineColor.Reset();
                }
            }
        }
    }

    /// <summary>
    /// Adds the amount to every blackboard player that has a Vitals component; players without one
    /// are skipped.
    /// </summary>
    public static void AddPlayerRage(float rageAmount)
    {
        if (AIBlackboard.Instance != null)
        {
            for (int i = 0; i < AIBlackboard.Instance.Players.Count; ++i)
            {
                Vitals playerVitals = AIBlackboard.Instance.Players[i].GetComponent<Vitals>();

                if (playerVitals != null)
                {
                    // The flag is forced on only around the addition, and its previous value is
                    // restored afterwards. The addition is made with changes allowed, and the
                    // player's own setting is left as it was.
                    bool canChargeRage = playerVitals.canChangeRage;
                    playerVitals.canChangeRage = true;
                    playerVitals.Rage += rageAmount;
                    playerVitals.canChangeRage = canChargeRage;
                }
            }
        }
    }

    /// <summary>
    /// Fills each drop-prefab array only when it is null or empty, so repeated calls keep what is
    /// already set. One rage pickup and two health pickups are loaded, and a missing resource
    /// leaves a null entry because the as cast of a null load is null.
    /// </summary>
    public static void InitDropPrefabs()
    {
        //Set the rage chunk prefabs
        if (GlobalVariables.rageChunkPrefabs == null || GlobalVariables.rageChunkPrefabs.Length == 0)
        {
            GlobalVariables.rageChunkPrefabs = new GameObject[1];
            GlobalVariables.rageChunkPrefabs[0] = Resources.Load("Pickups/RageChunkPickup") as GameObject;
        }

        //Set the health chunk prefabs
        if (GlobalVariables.healthChunkPrefabs == null || GlobalVariables.healthChunkPrefabs.Length == 0)
        {
            GlobalVariables.healthChunkPrefabs = new GameObject[2];
            GlobalVariables.healthChunkPrefabs[0] = Resources.Load("Pickups/HealthChunkPickup1") as GameObject;
            GlobalVariables.healthChunkPrefabs[1] = Resources.Load("Pickups/HealthChunkPickup2") as GameObject;
        }
    }    

    /// <summary>
    /// Resources are numbered from 1 with no gaps. For a wood type the loop loads
    /// Chunks/WoodChunk1, Chunks/WoodChunk2 and so on, and stops at the first missing number. With
    /// WoodChunk1 to WoodChunk3 present and WoodChunk4 absent, the list holds three prefabs.
    /// </summary>
    public static List<GameObject> LoadChunkPrefabs(ChunkType chunkType)
    {
        string chunkResourcePath = "Chunks/";

        // Light, medium and heavy wood share one prefab set, as do the three gore weights; the
        // weight matters to GetChunkCount, not here.
        if (chunkType == ChunkType.WoodLight || chunkType == ChunkType.WoodMedium || chunkType == ChunkType.WoodHeavy)
        {
            chunkResourcePath += "WoodChunk";
        }
        else if (chunkType == ChunkType.GoreLight || chunkType == ChunkType.GoreMedium || chunkType == ChunkType.GoreHeavy)
        {
            chunkResourcePath += "Chunk";
        }
        else if (chunkType == ChunkType.GorePersist)
        {
            chunkResourcePath += "GorePersistChunk";
        }
        else if (chunkType == ChunkType.WoodPersist)
        {
            chunkResourcePath += "WoodPersistChunk";
        }
        else if (chunkType == ChunkType.RedWoodPersist)
        {
            chunkResourcePath += "RedWoodPersistChunk";
        }
        else if (chunkType == ChunkType.StoneBricksLight || chunkType == ChunkType.StoneBricksHeavy)
        {
            chunkResourcePath += "BrickPersistChunk";

        }

        // A type matching none of the branches leaves the path as Chunks/, so the loads below try
        // Chunks/1, Chunks/2 and so on.
        List<GameObject> chunkPrefabs = new List<GameObject>();

        // The cap of 1000 only bounds the search; if the first number is missing, the result is an
        // empty list.
        for (int chunkNumber = 0; chunkNumber < 1000; ++chunkNumber)
        {
            Object chunkPrefab = Resources.Load(chunkResourcePath + (chunkNumber + 1));

            if (chunkPrefab != null)
            {
                chunkPrefabs.Add(chunkPrefab as GameObject);
            }
            else
            {
                break;
            }
        }
        return chunkPrefabs;
    }

    /// <summary>
    /// Gives the piece count for a chunk type: light types give 1, medium types and
    /// StoneBricksHeavy give 4, heavy types give 10, and any other type, such as the persist ones,
    /// gives 0.
    /// </summary>
    public static int GetChunkCount(ChunkType chunkType)
    {
        if (chunkType == ChunkType.WoodLight || chunkType == ChunkType.GoreLight || chunkType == ChunkType.StoneBricksLight)
        {
            return 1;
        }
        else if (chunkType == ChunkType.WoodMedium || chunkType == ChunkType.GoreMedium || chunkType == ChunkType.StoneBricksHeavy)
        {
            return 4;
        }
        else if (chunkType == ChunkType.WoodHeavy || chunkType == ChunkType.GoreHeavy)
        {
            return 10;
        }

        return 0;
    }

    /// <summary>
    /// Bonus for a hit streak: 99 gives 50, exactly 100 gives 100, and 101 or more gives 200; zero
    /// and negative streaks fall in the first band.
    /// </summary>
    public static int GetHitStreakBonus(int hitStreak)
    {
        if (hitStreak < 100)
        {
            return 50;
        }
        else if (hitStreak == 100)
        {
            return 100;
        }
        else
        {
            return 200;
        }
    }

    /// <summary>
    /// Bonus for a kill streak: up to 3 (including zero) gives 100, 4 gives 200 and 5 gives 350.
    /// Beyond 5 only multiples of five pay 350, so 6 to 9 give 0, 10 gives 350 and 11 gives 0.
    /// </summary>
    public static int GetKillStreakBonus(int killStreak)
    {
        if (killStreak <= 3)
        {
            return 100;
        }
        else if (killStreak == 4)
        {
            return 200;
        }
        else if (killStreak == 5)
        {
            return 350;
        }
        else if (killStreak > 5)
        {
            if (killStreak % 5 == 0)
            {
                return 350;
            }
        }

        return 0;
    }

    public static bool IsWulver(PlayerCharacter playerCharacter)
    {
        return playerCharacter == PlayerCharacter.WulverBrennus || playerCharacter == PlayerCharacter.WulverCaradoc || playerCharacter == PlayerCharacter.WulverGuinevere;
    }

    /// <summary>
    /// LastNormalCharacter and LastCharacter are markers in the enum, not playable characters;
    /// every other value counts as valid.
    /// </summary>
    public static bool IsValidCharacter(PlayerCharacter playerCharacter)
    {
        return playerCharacter != PlayerCharacter.LastNormalCharacter && playerCharacter != PlayerCharacter.LastCharacter;
    }

    /// <summary>
    /// Steps forward within the character's own group. Stepping past LastNormalCharacter - 1 lands
    /// on the marker and wraps to 0, and stepping past LastCharacter - 1 wraps to WulverCaradoc. An
    /// input of LastCharacter or beyond gives 0.
    /// </summary>
    public static PlayerCharacter IncrementCharacter(PlayerCharacter playerCharacter)
    {
        int nextCharacter = (int)playerCharacter + 1;

        if (nextCharacter == (int)PlayerCharacter.LastNormalCharacter)
        {
            nextCharacter = 0;
        }
        else if (nextCharacter == (int)PlayerCharacter.LastCharacter)
        {
            nextCharacter = (int)PlayerCharacter.WulverCaradoc;
        }
        else if (nextCharacter > (int)PlayerCharacter.LastCharacter)
        {
            nextCharacter = 0;
        }

        return (PlayerCharacter)nextCharacter;
    }    

    public static PlayerCharacter IncrementCharacter(PlayerCharacter playerCharacter, PlayerCharacter disallowCharacter)
    {
        // The do-while always takes at least one step, then keeps stepping while the result equals
        // disallowCharacter, so that one character is skipped.
        do
        {
            playerCharacter = IncrementCharacter(playerCharacter);
        }
        while (playerCharacter == disallowCharacter);

        return playerCharacter;
    }

    public static PlayerCharacter DecrementCharacter(PlayerCharacter playerCharacter)
    {
        // Mirrors IncrementCharacter. Stepping back from 0 wraps to LastNormalCharacter - 1, and
        // stepping back from LastNormalCharacter + 1 lands on the marker and wraps to
        // LastCharacter - 1, so each group stays in its own loop.
        int nextCharacter = (int)playerCharacter - 1;

        if (nextCharacter < 0)
        {
            nextCharacter = (int)PlayerCharacter.LastNormalCharacter - 1;
        }
        else if (nextCharacter == (int)PlayerCharacter.LastNormalCharacter)
        {
            nextCharacter = (int)PlayerCharacter.LastCharacter - 1;
        }

        return (PlayerCharacter)nextCharacter;
    }

    public static PlayerCharacter DecrementCharacter(PlayerCharacter playerCharacter, PlayerCharacter disallowCharacter)
    {
        do
        {
            playerCharacter = DecrementCharacter(playerCharacter);
        }
        while (playerCharacter == disallowCharacter);

        return playerCharacter;
    }

    /// <summary>
    /// Gives the position within the character's group. Normal characters use their enum value,
    /// while wulver characters count from 0 at LastNormalCharacter + 1, so the value
    /// LastNormalCharacter + 2 gives index 1.
    /// </summary>
    public static int GetCharacterIndex(PlayerCharacter playerCharacter)
    {
        if (playerCharacter < PlayerCharacter.LastNormalCharacter)
        {
            return (int)playerCharacter;
        }

        return (int)playerCharacter - ((int)PlayerCharacter.LastNormalCharacter + 1);
    }

    public static PlayerCharacter GetWulverCharacter(PlayerCharacter playerCharacter)
    {
        switch (playerCharacter)
        {
            case PlayerCharacter.Caradoc:
                return PlayerCharacter.WulverCaradoc;

            case PlayerCharacter.Brennus:
                return PlayerCharacter.WulverBrennus;

            case PlayerCharacter.Guinevere:
                return PlayerCharacter.WulverGuinevere;

            case PlayerCharacter.WulverCaradoc:
            case PlayerCharacter.WulverBrennus:
            case PlayerCharacter.WulverGuinevere:
                return playerCharacter;

            default:
                // Characters with no wulver mapping return the LastCharacter marker, which
                // IsValidCharacter reports as invalid.
                return PlayerCharacter.LastCharacter;
        }
    }

    public static PlayerCharacter GetNormalCharacter(PlayerCharacter playerCharacter)
    {
        switch (playerCharacter)
        {
            case PlayerCharacter.WulverCaradoc:
                return PlayerCharacter.Caradoc;

            case PlayerCharacter.WulverBrennus:
                return PlayerCharacter.Brennus;

            case PlayerCharacter.WulverGuinevere:
                return PlayerCharacter.Guinevere;

            case PlayerCharacter.Caradoc:
            case PlayerCharacter.Brennus:
            case PlayerCharacter.Guinevere:
                return playerCharacter;

            default:
                // Any value outside the three wulver mappings, markers included, is returned
                // unchanged.
                return playerCharacter;
        }
    }

    public static void LoadSettingsFromProfile(UserProfile profile)
    {
        // Each read passes the current global as its default, so a key missing from the profile
        // keeps the value already in memory.
        GlobalVariables.musicVolume = profile.GetFloat("Audio_Music_Volume", GlobalVariables.musicVolume);
        GlobalVariables.sfxVolume = profile.GetFloat("Audio_SFX_Volume", GlobalVariables.sfxVolume);
        GlobalVariables.voiceVolume = profile.GetFloat("Audio_Voice_Volume", GlobalVariables.voiceVolume);        
        GlobalVariables.darkenDeadEnemies = profile.GetBool("Gameplay_Tint_Enemies", GlobalVariables.darkenDeadEnemies);
        GlobalVariables.showCaptions = profile.GetBool("Gameplay_Show_Captions", GlobalVariables.showCaptions);
        // Vibration follows the same rule, defaulting to the manager's current state.
        Singleton<VibrationManager>.Instance.SetVibrationEnabled(profile.GetBool("Gameplay_Vibration", Singleton<VibrationManager>.Instance.VibrationEnabled));
        // Quality options are stored as integers and cast back to GameOption.
        GlobalVariables.environmentDetail = (GameOption)profile.GetInt("Video_Environment_Quality", (int)GlobalVariables.environmentDetail);
        GlobalVariables.textureQuality = (GameOption)profile.GetInt("Video_Texture_Quality", (int)GlobalVariables.textureQuality);
        GlobalVariables.antiAliasing = (GameOption)profile.GetInt("Video_Anti_Aliasing", (int)GlobalVariables.antiAliasing);

        // Volumes are pushed only when the audio system instance exists; the globals are set
        // either way, so a later UpdateVolumes call applies them.
        if (DarkTonic.MasterAudio.MasterAudio.Instance)
        {
            UpdateVolumes();
        }

        // The language is set before the update message because that message reloads phrases for
        // LanguageUtils.CurrentLanguage.
        LanguageUtils.CurrentLanguage = SelectLanguage(profile);
        SendTranslationUpdateMessage();

        SingletonResource<InputManager>.Instance.LoadMappings(true);
    }

    public static SystemLanguage SelectLanguage(UserProfile profile)
    {
        // Make sure the selected language is supported by Unity at runtime, if not use English
        SystemLanguage selectedLanguage = Application.systemLanguage;

        // A stored language overrides the system language only when the key exists; a null profile
        // keeps the system language.
        if (profile != null && profile.HasKey("Gameplay_Language"))
        {
            Debug.Log("Setting stored language");
            selectedLanguage = (SystemLanguage)profile.GetInt("Gameplay_Language", (int)selectedLanguage);
        }

        Debug.Log("Trying to set current language to " + selectedLanguage);

        SystemLanguage[] supportedLanguages = LanguageUtils.RuntimeSupportedLanguages;

        // Is the current language supported?
        bool multiplePlatformsSupported = false;

        for (int i = 0; i < supportedLanguages.Length; ++i)
        {
            if (selectedLanguage == supportedLanguages[i])
            {
                multiplePlatformsSupported = true;
                break;
            }
        }

        // Any language missing from the runtime list, whether stored or from the system, falls
        // back to English.
        if (!multiplePlatformsSupported)
        {
            Debug.Log("Language not supported at runtime: " + selectedLanguage);
            selectedLanguage = SystemLanguage.English;
        }

        return selectedLanguage;
    }

    public static void SendTranslationUpdateMessage(Canvas parentCanvas = null)
    {
        // Phrases are reloaded first, then note and achievement text is re-read from the localized
        // text assets; each step is skipped if its asset fails to load.
        LanguageUtils.LoadPhrases(string.Empty, true);
        Debug.Log("Set language to " + LanguageUtils.CurrentLanguage);

        TextAsset noteData = AssetBundleUtils.LoadAsset<TextAsset>(NoteManager.ResourceName, ".txt") as TextAsset;
        if (noteData != null)
        {
            NoteManager.Init(noteData.text);
        }

        noteData = AssetBundleUtils.LoadAsset<TextAsset>("Data/LOC_achievements", ".txt") as TextAsset;
        if (noteData != null && noteData != null)
        {
            AchievementManager.Init(noteData.text, false);
        }

        // When a canvas is given, only its hierarchy receives the message; otherwise every active
        // canvas in the loaded scenes does. BroadcastMessage reaches every component on the canvas
        // object and its children.
        if (parentCanvas != null)
        {
            parentCanvas.BroadcastMessage("TriggerTranslationUpdate");
        }
        else
        {
            Canvas[] allCanvas = GameObject.FindObjectsOfType(typeof(Canvas)) as Canvas[];

            foreach (var canvas in allCanvas)
            {
                canvas.BroadcastMessage("TriggerTranslationUpdate");
            }
        }
    }

    /// <summary>
    /// Maps p by linear interpolation between the paired key and value tables in GlobalConstants: a
    /// p halfway between two adjacent keys gives the value halfway between their values.
    /// </summary>
    public static float GetCFromP(float p)
    {
        // A p at or below 0 gives 0 and a p at or above 1 gives 1; a p below the first key, or at
        // or above the last key, falls through to 0.
        if (p <= 0) { return 0f; }
        if (p >= 1f) { return 1f; }

        for (int i = 0; i < GlobalConstants.PseudoRandomKeys.Length - 1; ++i)
        {
            if (p >= GlobalConstants.PseudoRandomKeys[i] && p < GlobalConstants.PseudoRandomKeys[i + 1])
            {
                float lerpFraction = (p - GlobalConstants.PseudoRandomKeys[i]) / (GlobalConstants.PseudoRandomKeys[i + 1] - GlobalConstants.PseudoRandomKeys[i]);
                return Mathf.Lerp(GlobalConstants.PseudoRandomValues[i], GlobalConstants.PseudoRandomValues[i + 1], lerpFraction);
            }
        }

        return 0f;
    }

    /// <summary>
    /// Sets the layer on the object and then, depth first, on every descendant, whether active or
    /// not.
    /// </summary>
    public static void SetLayer(GameObject go, int layer)
    {
        go.layer = layer;
        for (int i = 0; i < go.transform.childCount; ++i)
        {
            GlobalUtils.SetLayer(go.transform.GetChild(i).gameObject, layer);
        }
    }

    public static bool IsDeviceLost()
    {
        // The 2x2 texture is created once and kept in GlobalVariables. A render texture whose
        // hardware resource is lost reports IsCreated as false, and this check uses that to detect
        // a lost device.
        if (GlobalVariables.deviceLostRTT == null)
        {
            GlobalVariables.deviceLostRTT = new RenderTexture(2, 2, 0, RenderTextureFormat.Default);
            GlobalVariables.deviceLostRTT.useMipMap = false;
            GlobalVariables.deviceLostRTT.Create();
        }

        if (GlobalVariables.deviceLostRTT != null && !GlobalVariables.deviceLostRTT.IsCreated())
        {
            return true;
        }

        return false;
    }

    public static void ForceRebuildSprites()
    {
        // Without a tk2d system instance nothing is rebuilt, not even skeletons.
        if (!tk2dSystem.HasInstance)
        {
            return;
        }

        // Resources.FindObjectsOfTypeAll also returns inactive objects and loaded assets, so
        // hidden sprites are rebuilt too.
        tk2dSprite[] allSprites = Resources.FindObjectsOfTypeAll(typeof(tk2dSprite)) as tk2dSprite[];
        for (int sprite = 0; sprite < allSprites.Length; ++sprite)
        {
            allSprites[sprite].ForceBuild();
        }

        tk2dClippedSprite[] allClippedSprites = Resources.FindObjectsOfTypeAll(typeof(tk2dClippedSprite)) as tk2dClippedSprite[];
        for (int sprite = 0; sprite < allClippedSprites.Length; ++sprite)
        {
            allClippedSprites[sprite].ForceBuild();
        }

        // One cache object is reused across skeletons; each save is restored in the same loop
        // pass, before the next skeleton is saved.
        AnimationStateCache stateCache = new AnimationStateCache();

        SkeletonRenderer[] allSkeletons = Resources.FindObjectsOfTypeAll(typeof(SkeletonRenderer)) as SkeletonRenderer[];
        for (int skeleton = 0; skeleton < allSkeletons.Length; ++skeleton)
        {
            AnimationController animController = allSkeletons[skeleton].GetComponent<AnimationController>();

            if (animController != null)
            {
                if (allSkeletons[skeleton] is SkeletonAnimation)
                {
                    stateCache.Save(animController, allSkeletons[skeleton] as SkeletonAnimation);
                }
            }

            // The renderer is switched off during Reset and back on after it, so a skeleton whose
            // renderer was already disabled ends up enabled.
            Renderer skeletonRenderer = allSkeletons[skeleton].GetComponent<Renderer>();

            if (skeletonRenderer != null)
            {
                skeletonRenderer.enabled = false;
            }

            allSkeletons[skeleton].Reset();

            if (skeletonRenderer != null)
            {
                skeletonRenderer.enabled = true;
            }

            SpineColorController spineColorController = allSkeletons[skeleton].GetComponent<SpineColorController>();
            if (spineColorController != null)
            {
                spineColorController.Reset();
            }

            SpineColorTint spineColorTint = allSkeletons[skeleton].GetComponent<SpineColorTint>();
            if (spineColorTint != null)
            {
                spineColorTint.ForceUpdate();
            }

            if (animController != null)
            {
                if (allSkeletons[skeleton] is SkeletonAnimation)
                {
                    stateCache.Restore(animController, allSkeletons[skeleton] as SkeletonAnimation);

                    // After the restore, if the controller is enabled and was not playing an
                    // animation of its own, it is forced into its looped animation.
                    if (!stateCache.isPlayingControllerAnimation && animController.enabled)
                    {
                        animController.ForceLooped();
                    }
                }
            }
        }

        // Player skeletons get a further reset through their own method after the general pass.
        if (LevelController.Instance != null)
        {
            for (int i = 0; i < LevelController.Instance.players.Length; ++i)
            {
                if (LevelController.Instance.players[i] != null)
                {
                    LevelController.Instance.players[i].ResetSkeleton();
                }
            }
        }

        // Recreating the probe texture makes IsDeviceLost report false again until the next loss.
        if (GlobalVariables.deviceLostRTT != null && !GlobalVariables.deviceLostRTT.IsCreated())
        {
            GlobalVariables.deviceLostRTT.Create();
        }

        // A full garbage collection runs at the end, after all the rebuilds.
        System.GC.Collect();
    }
}
