/*
 * Runs a one-shot startup coroutine that loads shared game resources in a fixed order and reports
 * progress through three flags. StartPreload launches PreloadAssets only when no load is running.
 * The coroutine first makes sure the tk2d system and its resource data exist, then preloads the
 * console remap popup and the score, difficulty, weapon and spawn-policy singletons; each step
 * polls once per frame until its preload finishes and logs the elapsed real time. After waiting on
 * the PreloadManager it raises CanLoadScenes, then caches the tablet, pause and score-screen
 * prefabs and finally sets IsDone. Callers poll the flags rather than receiving a callback.
 */
using UnityEngine;
using System.Collections;

public class AssetLoadManager : SingletonResource<AssetLoadManager> {

    public PreloadAssetPack mainAssetPack;
    public GameObject pauseMenuPrefab;
    public GameObject tabletPopupPrefab;
    public GameObject scoreScreenPrefab;

    /// <summary>
    /// Guards against a second concurrent coroutine; set in StartPreload and cleared only at the
    /// very end of PreloadAssets.
    /// </summary>
    private bool isLoading;
    private bool loadingComplete;
    /// <summary>
    /// Starts true so scenes may load before any preload is requested; StartPreload drops it to
    /// false until the core resources are ready.
    /// </summary>
    private bool canLoadScenes = true;
    /// <summary>
    /// Chosen per call by StartPreload; when false the coroutine skips waiting on the
    /// PreloadManager.
    /// </summary>
    private bool loadAssetPack = true;

    /// <summary>
    /// A call made while a load is running is ignored, including its loadPack value. After a load
    /// completes, calling again starts a fresh pass, in which each step skips itself when its
    /// resource already exists.
    /// </summary>
    public void StartPreload(bool loadPack = true){
        if (!isLoading) {
            isLoading = true;
            loadingComplete = false;
            canLoadScenes = false;
            loadAssetPack = loadPack;

            StartCoroutine(PreloadAssets());
        }
    }

    public bool IsLoading { get { return isLoading; } }
    public bool IsDone { get { return loadingComplete; } }
    public bool CanLoadScenes { get { return canLoadScenes; } }

    IEnumerator PreloadAssets() {

        if( !tk2dSystem.HasInstance )
        {
            // A null op means there is no bundle operation to wait for, so the instance is left as
            // it was.
            AssetBundleManager.LoadAssetOp systemOp = tk2dSystem.LoadSystemAssetBundle();
            if( systemOp != null )
            {
                // The do-while yields at least one frame before IsDone is first checked.
                do
                {
                    yield return null;
                }
                while ( !systemOp.IsDone() );

                tk2dSystem.RefreshInstance( systemOp.GetAsset<tk2dSystem>() );
            }
        }

        // Runs after the system step so that tk2dSystem.inst refers to the instance refreshed
        // above when one was loaded.
        if (!tk2dSystem.inst.HasResourceAssetData) {

            float startLoadtime = Time.realtimeSinceStartup;
            AssetBundleUtils.AssetBundleAsyncOperation assetLoadOp = AssetBundleUtils.LoadAssetAsync<tk2dSystemAssetData>("tk2d/tk2dSystemAssetData", ".asset");
		    // A null op ends the wait at once and no resource references are added, but the timing
		    // is still logged.
		    while (assetLoadOp != null && !assetLoadOp.IsDone) {
			    yield return null;
		    }

            if (assetLoadOp != null) {
                tk2dSystem.inst.AddAllResourceReferences(assetLoadOp.GetAsset<tk2dSystemAssetData>());
            }

            Debug.Log("Main 2D toolkit resources loaded: " + (Time.realtimeSinceStartup - startLoadtime));
            
        }

        // Each block below follows one pattern: start the preload, yield a frame at a time while
        // it is preloading and not yet done, then log the elapsed real time. If IsPreloading is
        // already false after StartPreloading, the wait ends immediately.
        if(!SceneManagerAssetBundle<ConsoleRemapPopup>.ExistsOrHidden) {
            SceneManagerAssetBundle<ConsoleRemapPopup>.StartPreloading();
            float startLoadtime = Time.realtimeSinceStartup;
            while(SceneManagerAssetBundle<ConsoleRemapPopup>.IsPreloading() && !SceneManagerAssetBundle<ConsoleRemapPopup>.IsPreloadingDone()){
                yield return null;
            }

            Debug.Log("Console remap created: " + (Time.realtimeSinceStartup - startLoadtime));
            yield return null;
        }

        if(!SingletonResource<ScorePrefabData>.Exists){
            SingletonResource<ScorePrefabData>.StartPreloading();
            float startLoadtime = Time.realtimeSinceStartup;
            while(SingletonResource<ScorePrefabData>.IsPreloading() && !SingletonResource<ScorePrefabData>.IsPreloadingDone()){
                yield return null;
            }

            if (SingletonResource<ScorePrefabData>.PreloadedPrefab != null) {

                ScorePrefabData prefab = SingletonResource<ScorePrefabData>.GetInstanceFromPreload();
            }

            Debug.Log("Score prefabs created: " + (Time.realtimeSinceStartup - startLoadtime));
            yield return null;
        }

        if(!SceneManagerAssetBundle<DifficultyPopup>.Exists){
            SceneManagerAssetBundle<DifficultyPopup>.StartPreloading();
            float startLoadtime = Time.realtimeSinceStartup;
            while(SceneManagerAssetBundle<DifficultyPopup>.IsPreloading() && !SceneManagerAssetBundle<DifficultyPopup>.IsPreloadingDone()){
                yield return null;
            }
            
            if (SceneManagerAssetBundle<DifficultyPopup>.PreloadedPrefab != null) {
                
                // The instance created from the preload is destroyed straight away, so this step
                // leaves its object destroyed.
                DifficultyPopup prefab = SceneManagerAssetBundle<DifficultyPopup>.GetInstanceFromPreload();
				Destroy(prefab.gameObject);
            }

            Debug.Log("Difficulty prefabs created: " + (Time.realtimeSinceStartup - startLoadtime));
            yield return null;
        }

        if(!SingletonResource<WeaponPrefabData>.Exists){
            SingletonResource<WeaponPrefabData>.StartPreloading();
            float startLoadtime = Time.realtimeSinceStartup;
            while(SingletonResource<WeaponPrefabData>.IsPreloading() && !SingletonResource<WeaponPrefabData>.IsPreloadingDone()){
                yield return null;
            }

            if (SingletonResource<WeaponPrefabData>.PreloadedPrefab != null) {
                
                WeaponPrefabData prefab = SingletonResource<WeaponPrefabData>.GetInstanceFromPreload();
            }

            Debug.Log("Weapon prefabs created: " + (Time.realtimeSinceStartup - startLoadtime));
            yield return null;
        }

        if(!SingletonResource<SpawnPolicyManager>.Exists){
            SingletonResource<SpawnPolicyManager>.StartPreloading();
            float startLoadtime = Time.realtimeSinceStartup;
            while(SingletonResource<SpawnPolicyManager>.IsPreloading() && !SingletonResource<SpawnPolicyManager>.IsPreloadingDone()){
                yield return null;
            }

            if (SingletonResource<SpawnPolicyManager>.PreloadedPrefab != null) {
                
                SpawnPolicyManager prefab = SingletonResource<SpawnPolicyManager>.GetInstanceFromPreload();
            }

            Debug.Log("Spawn policies created: " + (Time.realtimeSinceStartup - startLoadtime));
        }

        // Waits for the PreloadManager only when a pack is assigned and StartPreload asked for it;
        // afterwards the manager's GameObject is deactivated.
        if (mainAssetPack != null && loadAssetPack) {
            float startLoadtime = Time.realtimeSinceStartup;
            while(SceneManagerResource<PreloadManager>.Instance.IsLoading){
                yield return null;
            }

            Debug.Log("Skeletons preloaded: " + (Time.realtimeSinceStartup - startLoadtime));
            SceneManagerResource<PreloadManager>.Instance.gameObject.SetActive(false);
        }

        // Scenes may load from here on while the remaining UI prefabs keep loading; the extra
        // yield puts one frame between raising the flag and the next step.
        canLoadScenes = true;
        yield return null;

        // These three steps store the preloaded prefab asset itself in the field instead of
        // instancing it. A field already set in the inspector skips its step, and a null preload
        // leaves the field null.
        if (tabletPopupPrefab == null) {
            float startLoadtime = Time.realtimeSinceStartup;
            SceneManagerAssetBundle<TabletPopup>.StartPreloading();

            while(SceneManagerAssetBundle<TabletPopup>.IsPreloading() && !SceneManagerAssetBundle<TabletPopup>.IsPreloadingDone()){
                yield return null;
            }

            if (SceneManagerAssetBundle<TabletPopup>.PreloadedPrefab != null) {
                tabletPopupPrefab = SceneManagerAssetBundle<TabletPopup>.PreloadedPrefab;
            }

            Debug.Log("Tablet popup cached: " + (Time.realtimeSinceStartup - startLoadtime));
        }

        if (pauseMenuPrefab == null) {
            float startLoadtime = Time.realtimeSinceStartup;
            SceneManagerAssetBundle<PauseMenu>.StartPreloading();

            while(SceneManagerAssetBundle<PauseMenu>.IsPreloading() && !SceneManagerAssetBundle<PauseMenu>.IsPreloadingDone()){
                yield return null;
            }

            if (SceneManagerAssetBundle<PauseMenu>.PreloadedPrefab != null) {
                pauseMenuPrefab = SceneManagerAssetBundle<PauseMenu>.PreloadedPrefab;
            }

            Debug.Log("Pause menu cached: " + (Time.realtimeSinceStartup - startLoadtime));
        }

        if (scoreScreenPrefab == null) {
            float startLoadtime = Time.realtimeSinceStartup;
            SceneManagerAssetBundle<ScoreScreenUI>.StartPreloading();

            while(SceneManagerAssetBundle<ScoreScreenUI>.IsPreloading() && !SceneManagerAssetBundle<ScoreScreenUI>.IsPreloadingDone()){
                yield return null;
            }

            if (SceneManagerAssetBundle<ScoreScreenUI>.PreloadedPrefab != null) {
                scoreScreenPrefab = SceneManagerAssetBundle<ScoreScreenUI>.PreloadedPrefab;
            }

            Debug.Log("Score screen cached: " + (Time.realtimeSinceStartup - startLoadtime));
        }

        // IsLoading and IsDone change together only here, so IsDone stays false for the whole run,
        // and a repeated StartPreload resets it.
        isLoading = false;
        loadingComplete = true;
        yield break;
    }
}
