/*
 * Places shadow objects under a Spine character and tints or scales them by the character's height
 * above the ground beneath. Start clones one shadow material for sharing, and the first Update
 * assigns it to every shadow. After a bounds check against CameraSystem, Update looks up bones
 * once. It then refreshes at most four shadows per frame in turn, resuming from
 * currentShadowIndex, and moves each one under ShadowManager's root the first time. OnEnable,
 * OnDisable and OnDestroy carry this component's state over to those shadow objects.
 */
using UnityEngine;
using Spine;

public class SkeletonShadowController : MonoBehaviour
{
    /// <summary>
    /// Per-shadow settings; the hidden fields are runtime state filled in by Start and Update.
    /// </summary>
    [System.Serializable]
    public class Shadow
    {
        public Transform parentShadowTransform;
        public Transform offsetTransform;
        public Transform shadowTransform;
        public Renderer shadowRenderer;
        public string boneName;
        [HideInInspector]
        public Material _shadowMaterial;
        public Vector3 localOffset = Vector3.zero;
        public Vector3 globalOffset = Vector3.zero;
        public bool fadeShadow = true;
        public bool scaleShadow;
        [HideInInspector]
        public Bone _bone;
        [HideInInspector]
        public Quaternion _origRot;
        [HideInInspector]
        public bool hasSetParent;
    }


    public SkeletonAnimation spineAnimation;
    public RaycastCharacterController characterController;
    public Shadow[] shadows;
    /// <summary>
    /// When false, offsetTransform's local y is not added to the shadow height.
    /// </summary>
    [HideInInspector]
    public bool useOffsetTransform = true;

    private Transform spineAnimationTransform;
    private Transform myTransform;
    /// <summary>
    /// Index the next Update starts from, so work for many shadows is spread across frames.
    /// </summary>
    private int currentShadowIndex;

    private bool bonesProcessed;
    private bool materialSet;
    private Material mainMaterial;

    /// <summary>
    /// Shadows with a disabled renderer are skipped by Update, so they keep their last position
    /// until enabled again.
    /// </summary>
    public void SetRenderingEnabled(bool b) {
        for (int i = 0; i < shadows.Length; i++)
        {
            shadows[i].shadowRenderer.enabled = b;
        }
    }
    void Awake()
    {
        if (spineAnimation != null) spineAnimationTransform = spineAnimation.transform;
        myTransform = transform;
    }

    void Start()
    {
        for (int i = 0; i < shadows.Length; i++)
        {
            // Only the first shadow without a parent shadow is cloned; that shadow gets the clone
            // through the one-time loop in Update, since this branch does not assign it.
            if (mainMaterial == null && shadows[i].parentShadowTransform == null)
                mainMaterial = Instantiate(shadows[i].shadowRenderer.material);
            else if (mainMaterial != null)
            {
                shadows[i]._shadowMaterial = mainMaterial;
                shadows[i].shadowRenderer.material = shadows[i]._shadowMaterial;
            }
            // The world rotation is stored here and restored on each update, so the shadow keeps
            // it after being moved under the shared root.
            shadows[i]._origRot = shadows[i].shadowTransform.rotation;
            shadows[i].shadowTransform.hideFlags = HideFlags.HideInHierarchy;
            // The owner's name is prefixed so shadows gathered under the shared root can be told
            // apart.
            shadows[i].shadowTransform.gameObject.name = name + "_" + shadows[i].shadowTransform.gameObject.name;

            shadows[i].hasSetParent = false;
        }
        
    }

    void OnEnable()
    {
        for (int i = 0; i < shadows.Length; i++)
        {
            if (shadows[i].shadowTransform != null)
                shadows[i].shadowTransform.gameObject.SetActive(true);
        }
    }

    void OnDisable()
    {
        for (int i = 0; i < shadows.Length; i++)
        {
            if (shadows[i].shadowTransform != null)
                shadows[i].shadowTransform.gameObject.SetActive(false);
        }
    }

    void OnDestroy()
    {
        spineAnimation = null;
        characterController = null;
        // Shadows moved under ShadowManager's root are no longer children of this object, so they
        // are destroyed here, in play mode only.
        if (Application.isPlaying)
        {
            for (int i = 0; i < shadows.Length; i++)
            {
                if (shadows[i].shadowTransform != null)
                    Destroy(shadows[i].shadowTransform.gameObject);
            }
        }
    }

    void Update()
    {
        if (spineAnimationTransform == null)
            return;
        if (spineAnimation != null && spineAnimation.Skeleton == null)
            return;
        if (CameraSystem.Instance != null)
        {
            if (!CameraSystem.Instance.InsideCameraBounds(myTransform, -2))
                return;
        }

        // Bones are looked up once, the first time a skeleton exists. Entries with an empty or
        // unknown bone name keep a null _bone; the loop below then leaves out the bone's offset
        // and scale.
        if (!bonesProcessed && spineAnimation != null && spineAnimation.Skeleton != null)
        {
            for (int i = 0; i < shadows.Length; i++)
            {
                // Get bones if we need them.
                if (!string.IsNullOrEmpty(shadows[i].boneName))
                    shadows[i]._bone = spineAnimation.skeleton.FindBone(shadows[i].boneName);                
            }
            bonesProcessed = true;
        }

        if (!materialSet && mainMaterial != null)
        {
            for (int i = 0; i < shadows.Length; i++)
            {
                shadows[i]._shadowMaterial = mainMaterial;
                shadows[i].shadowRenderer.material = shadows[i]._shadowMaterial;
            }
            materialSet = true;
        }

        var parentPos = spineAnimationTransform.position;
        int startIndex = currentShadowIndex;
        // Example with 10 shadows: one frame handles indices 0 to 3, the next 4 to 7, the next 8,
        // 9, 0 and 1. With 3 shadows the loop stops after 3 steps when the index wraps back to
        // startIndex.
        int maxIt = 4;
        int it = 0;
        while (true)
        {
            Shadow shadow = shadows[currentShadowIndex];
            if (shadow.shadowRenderer.enabled)
            {
                if (!shadow.hasSetParent)
                {
                    shadow.shadowTransform.SetParent(ShadowManager.Instance.ShadowRoot, false);
                    shadow.hasSetParent = true;
                }
                // Get local scaled offset
                Vector3 localScaledOffset = spineAnimationTransform.rotation * shadow.localOffset;
                Vector3 pos = parentPos;
                // Only the bone's WorldX is used here, along the character's right vector; its
                // WorldY is used only for shadows with a parent shadow.
                pos += spineAnimationTransform.right * (shadow._bone != null ? shadow._bone.WorldX : 0f);
                pos += localScaledOffset;
                pos += shadow.globalOffset;

                // Allow a shadow to have a parent
                if (shadow.parentShadowTransform == null)
                {
                    bool hasFoundPos = false;
                    float biggestYPos = float.MinValue;
                    if (characterController != null)
                    {
                        // The shadow sits at the highest of the last foot collision points that
                        // the controller reports.
                        for (int i = 0; i < characterController.feetColliders.Length; i++)
                        {
                            Vector3 lastPos = Vector3.zero;
                            if (characterController.GetLastFootCollision(i, out lastPos))
                            {
                                hasFoundPos = true;
                                if (lastPos.y > biggestYPos)
                                    biggestYPos = lastPos.y;

                            }
                        }
                    }
                    if (hasFoundPos)
                    {
                        pos.y = biggestYPos;
                    }
                    else
                    {
                        if (!hasFoundPos)
                        {
                            RaycastHit hit;
                            // Without foot contacts, a ray cast from one unit above points 100
                            // units down on the Default layer sets the height; on a miss, pos.y
                            // keeps the offset height.
                            if (Physics.Raycast(pos + Vector3.up, -Vector3.up, out hit, 100f, 1 << LayerMask.NameToLayer("Default"))) 
                            {
                                pos.y = hit.point.y;
                            }
                        }
                    }

                }
                else
                {
                    // A child shadow takes its parent's local y plus the bone's WorldY instead of
                    // probing the ground.
                    pos.y = shadow.parentShadowTransform.localPosition.y + (shadow._bone != null ? shadow._bone.WorldY : 0f);

                }
                if (shadow.offsetTransform != null && useOffsetTransform)
                    pos.y += shadow.offsetTransform.localPosition.y;

                shadow.shadowTransform.position = pos;
                shadow.shadowTransform.rotation = shadow._origRot;



                Vector3 scale = Vector3.one;

                float distance = Mathf.Abs(parentPos.y - pos.y);
                // Example: distance 2 with shadowDistanceFactor 0.25 gives 0.5, halfway between
                // min and max; from distance 4 upward it is 1, giving shadowMinColor and
                // shadowMinScale.
                float shadowFactorT = Mathf.Clamp01(distance * ShadowManager.Instance.shadowDistanceFactor);

                if (shadow.fadeShadow)
                    shadow._shadowMaterial.SetColor("_ShadowColor", Color.Lerp(ShadowManager.Instance.shadowMinColor, ShadowManager.Instance.shadowMaxColor, 1 - shadowFactorT));

                if (shadow.scaleShadow)
                    scale = Vector3.one * Mathf.Lerp(ShadowManager.Instance.shadowMinScale, ShadowManager.Instance.shadowMaxScale, 1 - shadowFactorT);

                // Get transform From parent Bones to afffect Scale
                if (shadow._bone != null)
                {
                    // Bone scale multiplies the distance scale, or the default scale of one when
                    // scaleShadow is off.
                    scale.x *= shadow._bone.ScaleX;
                    scale.y *= shadow._bone.ScaleY;
                }

                shadow.shadowTransform.localScale = scale;
            }

            currentShadowIndex++;
            if (currentShadowIndex >= shadows.Length)
            {
                currentShadowIndex = 0;
            }

            it++;

            if (currentShadowIndex == startIndex)
                break;
            if (it >= maxIt)
                break;
        }
    }



}
