/*
 * Keeps up to four enemy HUD panels on screen, each bound to an EnemyBrain or a Vitals, and reuses
 * panels made ahead of time instead of creating new ones. Awake fills one pool for each prefab in
 * pooledHUDs. AddEnemy takes a matching pooled panel, or instantiates one when that pool is empty,
 * and appends it to controllers. UpdatePositions then reparents every shown panel to a boss or
 * enemy anchor according to its order in that list. RemoveEnemy and ClearEnemies return pooled
 * panels to their pool, transparent and disabled, and destroy panels that have no pooledPrefab.
 * hudActive, set by UpdateHUDActive, keeps newly added panels hidden while the HUD is turned off.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class EnemyHUDManager : SceneManager<EnemyHUDManager>
{
    /// <summary>
    /// Caps the number of panels AddEnemy lets stay shown, and sets how many copies Awake pools for
    /// each non-boss prefab.
    /// </summary>
    public const int MaxEnemies = 4;
    public const float ZPos = 20f;
    #region Exposed to Inspector
    /// <summary>
    /// Anchors for non-boss panels, used in order: the nth non-boss panel in controllers is
    /// parented under enemyPositions[n], so this array needs as many entries as non-boss panels can
    /// be shown.
    /// </summary>
    public Transform[] enemyPositions = null;
    /// <summary>
    /// Anchors for boss panels, indexed the same way by each boss panel's rank among the bosses in
    /// controllers.
    /// </summary>
    public Transform[] bossPositions = null;
    /// <summary>
    /// Prefabs pooled in Awake; one whose EnemyHUDController has isBoss set gets a single pooled
    /// copy, any other gets MaxEnemies copies.
    /// </summary>
    public GameObject[] pooledHUDs = null;
    #endregion
    #region HUDPool
    /// <summary>
    /// Held by value in a List, but huds is a reference, so pool[i].huds.Add changes the shared
    /// list even though pool[i] returns a copy of the struct.
    /// </summary>
    private struct PoolHUD
    {
        public GameObject prefab;
        public List<EnemyHUDController> huds;
    }
    #endregion
    #region Internals
    /// <summary>
    /// Panels currently shown, in order of addition: index 0 is the oldest and the first evicted,
    /// and the order decides which anchor each panel gets.
    /// </summary>
    private List<EnemyHUDController> controllers = new List<EnemyHUDController>();
    /// <summary>
    /// Remembers the last UpdateHUDActive value so panels added later start hidden when the HUD is
    /// off.
    /// </summary>
    private bool hudActive = true;
    #endregion
    #region Instance Variables & Unity Lifecycle
    private List<PoolHUD> pool = new List<PoolHUD>();

    /// <summary>
    /// Pooled panels start transparent and disabled, and pooledPrefab records which pool each one
    /// goes back to when it is released.
    /// </summary>
    public override void Awake()
    {
        // Setup our pool(s).
        for (int i = 0; i < pooledHUDs.Length; i++)
        {
            PoolHUD poolHUD = new PoolHUD();
            poolHUD.prefab = pooledHUDs[i];
            poolHUD.huds = new List<EnemyHUDController>();

            EnemyHUDController controller = pooledHUDs[i].GetComponent<EnemyHUDController>();
            for (int j = 0, jMax = controller != null && controller.isBoss ? 1 : MaxEnemies; j < jMax; j++)
            {
                GameObject hudObject = (GameObject)GameObject.Instantiate(pooledHUDs[i]);
                EnemyHUDController newController = hudObject.GetComponent<EnemyHUDController>();
                newController.pooledPrefab = pooledHUDs[i];
                newController.canvasGroup.alpha = 0.0f;
                newController.enabled = false;

                poolHUD.huds.Add(newController);
            }

            pool.Add(poolHUD);
        }
    }
    #endregion
    #region Enemy Management
    /// <summary>
    /// Objects tagged Ally get no panel, and a brain that already has a panel is ignored, so each
    /// brain is shown at most once.
    /// </summary>
    public void AddEnemy(EnemyBrain brain, GameObject prefab)
    {
        if (brain.gameObject.CompareTag("Ally"))
        {
            return;
        }

        for (int i = 0; i < controllers.Count; i++)
        {
            if (controllers[i].brain == brain)
            {
                return;
            }
        }

        // Frees slots until there is room for one more, evicting the oldest non-boss panel first.
        // When every panel shown is a boss's, the enemy gets no panel.
        while (controllers.Count >= MaxEnemies)
        {
            // Because BossCount is below the count, at least one non-boss panel exists, so the
            // loop ends. Example: [B1,B2,E1,E2] rotates to [B2,E1,E2,B1], then to [E1,E2,B1,B2],
            // then evicts E1 and leaves three panels.
            if (BossCount >= controllers.Count)
            {
                return;
            }

            // Boss HUDs should be cycled, placing them further from the center
            if (controllers[0].isBoss)
            {
                EnemyHUDController enemyHUDCont = controllers[0];
                controllers.RemoveAt(0);
                controllers.Add(enemyHUDCont);
                continue;
            }

            // A panel without pooledPrefab was instantiated on demand when its pool was empty, so
            // it is destroyed rather than pooled.
            if (controllers[0].pooledPrefab == null)
            {
                Object.Destroy(controllers[0].gameObject);
            }
            else
            {
                for (int i = 0; i < pool.Count; i++)
                {
                    if (pool[i].prefab == controllers[0].pooledPrefab)
                    {
                        // Add to the pool.
                        pool[i].huds.Add(controllers[0]);

                        // Disable it.
                        controllers[0].canvasGroup.alpha = 0.0f;
                        controllers[0].enabled = false;
                    }
                }
            }

            controllers.RemoveAt(0);
        }

        // Find a hud in the pool.
        EnemyHUDController controllerBase = null;
        // Takes the first free panel from the pool whose prefab matches. Pooled panels are made
        // opaque and enabled here because Awake and the release paths leave them hidden and
        // disabled.
        for (int i = 0; i < pool.Count; i++)
        {
            if (pool[i].prefab == prefab)
            {
                if (pool[i].huds.Count > 0)
                {
                    EnemyHUDController hudController = pool[i].huds[0];

                    controllerBase = hudController.GetComponent<EnemyHUDController>();
                    controllerBase.canvasGroup.alpha = 1.0f;
                    controllerBase.enabled = true;

                    pool[i].huds.RemoveAt(0);
                    break;
                }
            }
        }

        // The pool for this prefab is empty or missing. The new copy keeps pooledPrefab unset, so
        // it is destroyed, not pooled, when it is released.
        if (controllerBase == null)
        {
            GameObject hudObject = (GameObject)GameObject.Instantiate(prefab);
            controllerBase = hudObject.GetComponent<EnemyHUDController>();
        }

        // The brain and profile image are set before Init, so Init runs with this enemy already
        // bound.
        controllerBase.brain = brain;
        controllerBase.SetProfileImage(brain.profileImageName);
        controllerBase.Init();

        controllers.Add(controllerBase);

        // Runs after the append so the new panel, and any panels shifted by eviction, get anchors
        // matching the current order.
        UpdatePositions();

        // A panel taken from the pool was just made opaque, so it is hidden again while the HUD is
        // off. It stays enabled.
        if (!hudActive)
        {
            controllerBase.canvasGroup.alpha = 0.0f;
        }
    }

    /// <summary>
    /// Same flow as the EnemyBrain overload, but the duplicate check is on vitals and there is no
    /// Ally check, profile image or Init call.
    /// </summary>
    public void AddEnemy(Vitals vitals, GameObject prefab)
    {
        for (int i = 0; i < controllers.Count; i++)
        {
            if (controllers[i].vitals == vitals)
            {
                return;
            }
        }

        while (controllers.Count >= MaxEnemies)
        {
            if (BossCount >= controllers.Count)
            {
                return;
            }

            // Boss HUDs should be cycled, placing them further from the center
            if (controllers[0].isBoss)
            {
                EnemyHUDController enemyHUDCont = controllers[0];
                controllers.RemoveAt(0);
                controllers.Add(enemyHUDCont);
                continue;
            }

            if (controllers[0].pooledPrefab == null)
            {
                Object.Destroy(controllers[0].gameObject);
            }
            else
            {
                for (int i = 0; i < pool.Count; i++)
                {
                    if (pool[i].prefab == controllers[0].pooledPrefab)
                    {
                        // Add to the pool.
                        pool[i].huds.Add(controllers[0]);

                        // Disable it.
                        controllers[0].canvasGroup.alpha = 0.0f;
                        controllers[0].enabled = false;
                    }
                }
            }

            controllers.RemoveAt(0);
        }

        // Find a hud in the pool.
        EnemyHUDController controllerBase = null;
        for (int i = 0; i < pool.Count; i++)
        {
            if (pool[i].prefab == prefab)
            {
                if (pool[i].huds.Count > 0)
                {
                    EnemyHUDController hudController = pool[i].huds[0];

                    controllerBase = hudController.GetComponent<EnemyHUDController>();
                    controllerBase.canvasGroup.alpha = 1.0f;
                    controllerBase.enabled = true;

                    pool[i].huds.RemoveAt(0);
                    break;
                }
            }
        }

        if (controllerBase == null)
        {
            GameObject hudObject = (GameObject)GameObject.Instantiate(prefab);
            controllerBase = hudObject.GetComponent<EnemyHUDController>();
        }

        controllerBase.vitals = vitals;

        controllers.Add(controllerBase);

        UpdatePositions();

        if (!hudActive)
        {
            controllerBase.canvasGroup.alpha = 0.0f;
        }
    }

    /// <summary>
    /// Releases only the first panel bound to this brain. The list entry is removed even when its
    /// object is already destroyed, and the remaining panels are repositioned to fill the freed
    /// anchor.
    /// </summary>
    public void RemoveEnemy(EnemyBrain brain)
    {
        bool removed = false;
        for (int i = 0; i < controllers.Count; i++)
        {
            if (controllers[i].brain == brain)
            {
                // Unity's equality check treats a destroyed object as null, so a panel destroyed
                // elsewhere is dropped without being pooled.
                if (controllers[i] != null && controllers[i].gameObject != null)
                {
                    if (controllers[i].pooledPrefab == null)
                    {
                        Object.Destroy(controllers[i].gameObject);
                    }
                    else
                    {
                        for (int j = 0; j < pool.Count; j++)
                        {
                            if (pool[j].prefab == controllers[i].pooledPrefab)
                            {
                                // Add to the pool.
                                pool[j].huds.Add(controllers[i]);

                                // Disable it.
                                controllers[i].canvasGroup.alpha = 0.0f;
                                controllers[i].enabled = false;
                            }
                        }
                    }
                }

                controllers.RemoveAt(i);
                removed = true;
                break;
            }
        }

        if (removed)
        {
            UpdatePositions();
        }
    }

    /// <summary>
    /// Releases every shown panel as RemoveEnemy does. UpdatePositions is not called because no
    /// panels remain in the list.
    /// </summary>
    public void ClearEnemies()
    {
        for (int i = 0; i < controllers.Count; i++)
        {
            if (controllers[i] != null && controllers[i].gameObject != null)
            {
                if (controllers[i].pooledPrefab == null)
                {
                    Object.Destroy(controllers[i].gameObject);
                }
                else
                {
                    for (int j = 0; j < pool.Count; j++)
                    {
                        if (pool[j].prefab == controllers[i].pooledPrefab)
                        {
                            // Add to the pool.
                            pool[j].huds.Add(controllers[i]);

                            // Disable it.
                            controllers[i].canvasGroup.alpha = 0.0f;
                            controllers[i].enabled = false;
                        }
                    }
                }
            }
        }
        controllers.Clear();
    }

    /// <summary>
    /// Returns the live list rather than a copy, so any change a caller makes alters the manager's
    /// state.
    /// </summary>
    public List<EnemyHUDController> Controllers
    {
        get { return controllers; }
    }
    public int ControllerCount
    {
        get { return controllers.Count; }
    }
    public bool HasBoss
    {
        get
        {
            for (int i = 0; i < controllers.Count; i++)
            {
                if (controllers[i].isBoss)
                {
                    return true;
                }
            }

            return false;
        }
    }
    /// <summary>
    /// AddEnemy's eviction loop uses this count to detect when only boss panels are left.
    /// </summary>
    public int BossCount
    {
        get
        {
            int bossCount = 0;
            for (int i = 0; i < controllers.Count; i++)
            {
                if (controllers[i].isBoss)
                {
                    bossCount += 1;
                }
            }

            return bossCount;
        }
    }
    #endregion
    #region HUD Management
    /// <summary>
    /// Example: [E1,B1,E2] puts E1 under enemyPositions[0], B1 under bossPositions[0] and E2 under
    /// enemyPositions[1]. SetParent with worldPositionStays false, followed by zero local position
    /// and unit scale, snaps each panel onto its anchor.
    /// </summary>
    public void UpdatePositions()
    {
        int enemyCount = 0, bossCount = 0;
        for (int i = 0; i < controllers.Count; i++)
        {
            // Null or destroyed entries are skipped and do not use up an anchor.
            if (controllers[i] != null && controllers[i].gameObject != null)
            {
                if (controllers[i].isBoss)
                {
                    controllers[i].transform.SetParent(bossPositions[bossCount], false);
                    controllers[i].transform.localPosition = Vector3.zero;
                    controllers[i].transform.localScale = Vector3.one;

                    bossCount += 1;
                }
                else
                {
                    controllers[i].transform.SetParent(enemyPositions[enemyCount], false);
                    controllers[i].transform.localPosition = Vector3.zero;
                    controllers[i].transform.localScale = Vector3.one;

                    enemyCount += 1;
                }
            }
        }
    }

    /// <summary>
    /// Affects only the panels shown now; pooled panels stay hidden and disabled. The stored flag
    /// also governs panels added later.
    /// </summary>
    public void UpdateHUDActive(bool b)
    {
        hudActive = b;
        for (int i = 0; i < controllers.Count; i++)
        {
            controllers[i].canvasGroup.alpha = (b ? 1.0f : 0.0f);
            controllers[i].enabled = b;
        }
    }
    #endregion
}
