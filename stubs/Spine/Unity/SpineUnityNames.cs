// Stand-in for Spine-Unity's global component names: most files name these components without a namespace, six as Spine.Unity.X; both are one type.
global using SkeletonAnimation = Spine.Unity.SkeletonAnimation;
global using SkeletonRenderer = Spine.Unity.SkeletonRenderer;
global using SkeletonDataAsset = Spine.Unity.SkeletonDataAsset;
global using BoneFollower = Spine.Unity.BoneFollower;
