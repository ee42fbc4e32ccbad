/*
 * Describes one asset to warm up during loading and runs its load. StartLoad picks the source,
 * which is a Resources path, a tk2d asset bundle found by GUID, or an object assigned directly,
 * and either finishes at once or leaves an async operation pending. The owner calls Update each
 * frame until IsLoading is false. When the request completes, FinishLoad puts the asset to use by
 * type, for example by assigning it to a PreloadManager primitive renderer, instantiating a
 * prefab, queueing a pack's assets, or registering a tk2d resource or skeleton.
 */
using UnityEngine;

[System.Serializable]
public class PreloadAsset
{
  /// <summary>
  /// FinishLoad logs Invalid as an error, and Pack makes FinishLoad queue each asset of a
  /// PreloadAssetPack for a later load.
  /// </summary>
  public enum AssetType
  {
    Invalid,
    Texture,
    Sprite,
    Prefab,
    Shader,
    Pack,
    tk2dResource,
    Material,
    Skeleton,
    tk2dSpriteCollection,
  };

  public AssetType assetType = AssetType.Texture;
  public string resourceName = string.Empty;
  /// <summary>
  /// Takes precedence over resourceName, which is used only while this is null.
  /// </summary>
  public Object resourceObj;
  public bool instantiatePrefabs = true;
  public bool forceRequireRender = false;  // Forces this preload to load in the render phase (ie. Loading will stall the main thread) -- not recommended unless necessary

  [System.NonSerialized]
  public string assetSource = "PreloadManager";

  private Object resourceReference;
  private Object extraResourceReference;
  /// <summary>
  /// The pending async load; null when nothing is pending or after Update has finished it.
  /// </summary>
  private PreloadAssetOperation resourceRequest;
  private Transform rootTransform;
  /// <summary>
  /// Holds the instance created for a Prefab asset, and once it is set Update stops polling.
  /// </summary>
  private object loadedObj;
  private bool skeletonIsLoading = false;
  /// <summary>
  /// The tk2d GUID under which a tk2dResource loaded from a bundle is registered with tk2dSystem;
  /// empty when no registration is needed.
  /// </summary>
  private string loadingKey = string.Empty;

  /// <summary>
  /// Both stay -1 until StartLoad and FinishLoad stamp them with real time.
  /// </summary>
  private float loadStartTime = -1.0f;
  private float loadFinishTime = -1.0f;

  char[] tk2dResourceNameSeparators = new char[] { '|' };

  /// <summary>
  /// Resets the per-load state first, so a later FinishLoad measures from this call. If resourceObj
  /// is null and resourceName is empty, nothing starts and the finish time stays -1.
  /// </summary>
  public void StartLoad(Transform parentObj)
  {
    rootTransform = parentObj;
    skeletonIsLoading = false;
    loadStartTime = Time.realtimeSinceStartup;
    loadFinishTime = -1.0f;

    if (resourceObj == null && !string.IsNullOrEmpty(resourceName))
    {
      if( assetType == AssetType.tk2dSpriteCollection ) {
        string resourceGUID = resourceName;
        // A name containing "|" holds two GUIDs, the first for the 1x tk2d platform and the second
        // for any other, so "a|b" gives a on 1x. Any other number of parts logs an error and keeps
        // the whole name.
        if( resourceName.Contains( "|" ) ) {
          string[] subStrings = resourceName.Split( tk2dResourceNameSeparators );
          if( subStrings.Length == 2 ) {
            if( tk2dSystem.CurrentPlatform == "1x" ) {
              resourceGUID = subStrings[0];
            } else {
              resourceGUID = subStrings[1];
            }
          } else {
            Debug.LogError( "GUID string incorrectly formatted \"" + resourceName + "\"" );
          }
        }

        if (string.IsNullOrEmpty(resourceGUID))
          Debug.LogError("GUID string is blank!");
        else {
          // A GUID that is already registered loads synchronously; otherwise the tk2d bundle for
          // that GUID is requested and Update finishes the load.
          if (tk2dSystem.inst.HasResourceReference(resourceGUID))
          {
            resourceReference = tk2dSystem.LoadResourceByGUID<tk2dSpriteCollectionData>(resourceGUID);
            FinishLoad();
          }
          else
          {
            loadingKey = resourceGUID;
            AssetBundleUtils.AssetBundleAsyncOperation bundleOperation = AssetBundleUtils.LoadAssetAsync<tk2dResource>("tk2d/tk2d_" + resourceGUID, ".asset");
            if (bundleOperation != null)
            {
              resourceRequest = new AssetBundleUtilOperation(bundleOperation);
              resourceReference = null;
            }
            else
            {
              // With no bundle operation, FinishLoad runs with a null reference, which for this
              // type only stamps the finish time.
              resourceReference = null;
              FinishLoad();
            }
          }
        }
      } else {
        // Every other type, tk2dResource included, goes through Resources.LoadAsync, and Update
        // collects the result.
        resourceRequest = new ResourceLoadAssetOperation(Resources.LoadAsync(resourceName));
      }
    }
    else if (resourceObj != null) {
      if( assetType == AssetType.tk2dResource ) {
        Debug.LogError( "tk2d Resource object no longer supported: " + assetSource );
      } else if( assetType == AssetType.tk2dSpriteCollection ) {
        tk2dSpriteCollectionData sc = null;
        if( resourceObj is tk2dSpriteCollectionData ) {
          sc = resourceObj as tk2dSpriteCollectionData;
        } else if( resourceObj is GameObject ) {
          Debug.LogWarning( "Switch to a direct tk2dSpriteCollectionData reference... " + resourceObj.name );
          sc = ( resourceObj as GameObject ).GetComponent<tk2dSpriteCollectionData>();
        } else {
          Debug.LogError("Resource object needs to be tk2dSpriteCollectionData");
        }

        if( sc != null ) {
          string guid = sc.PlatformGUID;
          loadingKey = string.Empty;

          // A collection with no platform GUID, or one whose GUID is already registered, is used
          // as it is.
          if ( string.IsNullOrEmpty(guid) || tk2dSystem.inst.HasResourceReference(guid))
          {
            resourceReference = sc;
            FinishLoad();
          }
          else
          {
            loadingKey = guid;
            AssetBundleUtils.AssetBundleAsyncOperation bundleOperation = AssetBundleUtils.LoadAssetAsync<tk2dResource>("tk2d/tk2d_" + guid, ".asset");
            if (bundleOperation != null)
            {
              resourceRequest = new AssetBundleUtilOperation(bundleOperation);
              resourceReference = null;
            }
            else
            {
              resourceReference = null;
              FinishLoad();
            }
          }
        }
      } else {
        resourceReference = resourceObj;

        if( assetType == AssetType.Skeleton ) {
          if (resourceReference is SkeletonDataAsset)
          {
            SkeletonDataAsset data = resourceReference as SkeletonDataAsset;
            // A skeleton that is already referenced and has data needs no load; otherwise a
            // threaded load starts and Update polls it through UpdateSkeletonLoad.
            if (Candlelight.Singleton<SkeletonReferenceManager>.Instance.HasRef(data) && data.HasSkeletonData)
            {
              Debug.Log("Skeleton has already been loaded!", data);
              skeletonIsLoading = false;
            }
            else
            {
              data.ThreadedLoad();
              skeletonIsLoading = true;
            }
          }
          else {
            Debug.LogError("Asset of type Skeleton must be a SkeletonDataAsset - " + assetSource);
          }
        } else {
          FinishLoad();
        }
      }
    }
  }

  /// <summary>
  /// Puts the loaded reference to use according to assetType, then stamps the finish time. It is
  /// called from StartLoad when the asset is ready at once, or from Update when the request ends.
  /// </summary>
  private void FinishLoad()
  {
    if (assetType == AssetType.Invalid)
      Debug.LogError("(" + assetSource + ") - Invalid preload asset. Use Skeleton instead!");
    else if (assetType == AssetType.Texture)
    {
      MeshRenderer r = SceneManagerResource<PreloadManager>.Instance.GetPrimitiveMeshRenderer();
      if (r != null)
      {
        Material m = r.sharedMaterial;
        // The primitive mesh renderer's shared material takes the texture, so the renderer uses
        // it.
        m.mainTexture = resourceReference as Texture;
        r.sharedMaterial = m;
      }
    }
    else if (assetType == AssetType.Sprite)
    {
      SpriteRenderer r = SceneManagerResource<PreloadManager>.Instance.GetPrimitiveSpriteRenderer();
      r.sprite = resourceReference as Sprite;
    }
    else if (assetType == AssetType.Prefab)
    {
      // With instantiatePrefabs off, no instance is made and loadedObj stays null.
      if( instantiatePrefabs && resourceReference == null ) {
        Debug.LogError( "(" + assetSource + ") - Missing prefab asset: " + resourceName );
      } else if( instantiatePrefabs ) {
        // The copy is parented to the transform given to StartLoad and placed at its origin with
        // unit scale.
        GameObject newObj = GameObject.Instantiate((GameObject)resourceReference, rootTransform) as GameObject;
        newObj.transform.localPosition = Vector3.zero;
        newObj.transform.localScale = Vector3.one;
        loadedObj = newObj;
      }
    }
    else if (assetType == AssetType.Shader)
    {
      MeshRenderer r = SceneManagerResource<PreloadManager>.Instance.GetPrimitiveMeshRenderer();
      if (r != null)
      {
        Material oldMat = r.sharedMaterial;
        // Builds a new material from the loaded shader and keeps the old main texture.
        Material m = new Material(resourceReference as Shader);
        m.mainTexture = oldMat.mainTexture;
        r.sharedMaterial = m;
      }
    }
    else if (assetType == AssetType.Pack)
    {
      if( resourceReference is GameObject ) {
        PreloadAssetPack assetPack = ( resourceReference as GameObject ).GetComponent<PreloadAssetPack>();
        if( assetPack != null ) {
          for( int i = 0; i < assetPack.assets.Length; i++ ) {
            // Each queued asset is labelled with the pack's name for its log messages.
            assetPack.assets[i].assetSource = assetPack.name;
            SceneManagerResource<PreloadManager>.Instance.AddLateLoadAsset( assetPack.assets[i] );
          }
        }
      }
    }
    else if (assetType == AssetType.tk2dResource)
    {
      if( resourceReference != null && tk2dSystem.inst_NoCreate != null ) {
        if( resourceReference is tk2dResource ) {
          tk2dSystem.inst_NoCreate.AddResourceReference(loadingKey, resourceReference as tk2dResource);
        }
      }
    }
    else if (assetType == AssetType.tk2dSpriteCollection)
    {
      if( resourceReference != null && tk2dSystem.inst_NoCreate != null ) {
        tk2dSpriteCollectionData sc = null;
        if( resourceReference is tk2dSpriteCollectionData ) {
          // Collection data that was loaded directly is replaced by its inst. Anything else is
          // treated as a bundle tk2dResource, registered under loadingKey and unwrapped to its
          // object reference.
          sc = (resourceReference as tk2dSpriteCollectionData).inst;
        } else {
          tk2dResource res = resourceReference as tk2dResource;
          if( !string.IsNullOrEmpty (loadingKey) )
            tk2dSystem.inst_NoCreate.AddResourceReference(loadingKey, resourceReference as tk2dResource);
          sc = res.objectReference as tk2dSpriteCollectionData;
        }

        // Only the collection's first texture goes to the primitive renderer.
        if (sc != null && sc.textures.Length > 0)
        {
          MeshRenderer r = SceneManagerResource<PreloadManager>.Instance.GetPrimitiveMeshRenderer();
          if (r != null)
          {
            Material m = r.sharedMaterial;
            m.mainTexture = sc.textures[0];
            r.sharedMaterial = m;
          }
        }
      }
    }
    else if (assetType == AssetType.Material)
    {
      MeshRenderer r = SceneManagerResource<PreloadManager>.Instance.GetPrimitiveMeshRenderer();
      if (r != null)
        r.sharedMaterial = GameObject.Instantiate(resourceReference as Material) as Material;
    }
    else if( assetType == AssetType.Skeleton )
    {
      SkeletonDataAsset skeletonData = resourceReference as SkeletonDataAsset;
      if( skeletonData != null )
      {
        if( !string.IsNullOrEmpty( skeletonData.loadError ) ) {
          Debug.LogError(resourceReference.name + ": " + skeletonData.loadError );
        }

        // Registering with SkeletonReferenceManager lets a later StartLoad of the same data skip
        // reloading; load errors are logged, but the reference is still added.
        Candlelight.Singleton<SkeletonReferenceManager>.Instance.AddRef(skeletonData);
      }
      skeletonIsLoading = false;
    }

    loadFinishTime = Time.realtimeSinceStartup;
  }

  /// <summary>
  /// Destroys the instance held in loadedObj, except for packs, then clears loadedObj and the
  /// reference. For Texture and Shader, the instance renderer's shared material is destroyed first.
  /// </summary>
  public void Destroy()
  {
    if (loadedObj != null)
    {
      if (assetType == AssetType.Texture || assetType == AssetType.Shader)
      {
        if (loadedObj != null && loadedObj is GameObject)
        {
          Renderer r = (loadedObj as GameObject).GetComponent<Renderer>();
          if(r != null && r.sharedMaterial != null)
            Object.Destroy(r.sharedMaterial);
        }
      }

      if (assetType != AssetType.Pack) {
        GameObject.Destroy((GameObject)loadedObj);
      }
    }
    loadedObj = null;
    resourceReference = null;
  }

  // Call while loading -- returns false while the skeleton is still loading, otherwise returns true
  public bool UpdateSkeletonLoad()
  {
    // Anything that is not a SkeletonDataAsset counts as done, and so does a skeleton with no
    // threaded load running.
    if( resourceReference != null && resourceReference is SkeletonDataAsset ) {
      if (skeletonIsLoading) {
        SkeletonDataAsset asset = resourceReference as SkeletonDataAsset;
        if( !asset.threadedLoadingDone )
          return false;
      }
    } else
      return true;

    return true;
  }

  /// <summary>
  /// Polls the pending request, takes the asset once when it completes, then finishes the load. The
  /// else branch handles a skeleton whose threaded load began in StartLoad with no request.
  /// </summary>
  public void Update()
  {
    if( resourceRequest != null && loadedObj == null ) {
      if( resourceRequest.isDone ) {
        if( resourceReference == null ) {
          if( assetType == AssetType.tk2dResource ) {
            resourceReference = resourceRequest.GetAsset<tk2dResource>();
          } else if( assetType == AssetType.tk2dSpriteCollection ) {
            // The bundle result is registered under loadingKey here and unwrapped, so FinishLoad
            // receives collection data.
            tk2dResource res = (tk2dResource)resourceRequest.GetAsset<tk2dResource>();
            if( res != null ) {
              if( !string.IsNullOrEmpty( loadingKey ) && tk2dSystem.inst_NoCreate != null )
                tk2dSystem.inst_NoCreate.AddResourceReference(loadingKey, res);
              resourceReference = res.objectReference;
            }
          } else {
            resourceReference = resourceRequest.GetAsset();
          }
        }

        if( assetType == AssetType.Skeleton ) {
          // A skeleton that is still loading keeps its request, so the next Update checks again,
          // and once more than five seconds have passed since its threaded load began, a message
          // is logged each frame.
          if( UpdateSkeletonLoad() ) {
            FinishLoad();
            resourceRequest = null;
          } else if (resourceReference is SkeletonDataAsset) {
            SkeletonDataAsset data = resourceReference as SkeletonDataAsset;
            if( Time.realtimeSinceStartup - data.ThreadLoadStartTime > 5.0f ) {
              Debug.Log("Skeleton taking so long to load!");
            }
          }
          else
          {
            // A finished request that gave no SkeletonDataAsset is dropped and finished with no
            // reference.
            resourceRequest = null;
            resourceReference = null;
            FinishLoad();
          }
        } else {
          FinishLoad();
          resourceRequest = null;
        }
      }
    }
    else if( skeletonIsLoading && resourceReference != null && assetType == AssetType.Skeleton ) {
      if( UpdateSkeletonLoad() ) {
        FinishLoad();
        resourceRequest = null;
      }
    }
  }

  public bool IsLoading
  {
    get
    {
      // True while a skeleton's threaded load runs, or while a request with no reference yet is
      // not done; false when nothing was started.
      return ( assetType == AssetType.Skeleton && skeletonIsLoading ) || ( resourceReference == null && resourceRequest != null && !resourceRequest.isDone );
    }
  }

  public bool RequiresRender
  {
    get
    {
      // True for Sprite, Texture, Shader and tk2dSpriteCollection, whose FinishLoad feeds a
      // PreloadManager primitive renderer, or when forceRequireRender is set.
      return forceRequireRender || assetType == AssetType.Sprite || assetType == AssetType.Texture || assetType == AssetType.Shader || assetType == AssetType.tk2dSpriteCollection;
    }
  }

  public object LoadedObject {
    get {
      return loadedObj;
    }
  }

  public Object ResourceReference {
    get {
      return resourceReference;
    }
  }

  public float LoadStartTime {
    get {
      return loadStartTime;
    }
  }

  public float LoadFinishTime {
    get {
      return loadFinishTime;
    }
  }

  public float TotalLoadTime {
    get {
      // Zero until both stamps are set, so a start of 3.2 and a finish of 4.0 give 0.8 seconds.
      if (loadStartTime < 0.0f || loadFinishTime < 0.0f)
        return 0.0f;
      else
        return loadFinishTime - loadStartTime;
    }
  }
}
