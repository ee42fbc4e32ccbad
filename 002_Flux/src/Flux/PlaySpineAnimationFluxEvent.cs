using UnityEngine;
using Spine.Unity;
using Spine;

namespace Flux
{
    [FEvent("Animation/Spine Animation")]
    public class PlaySpineAnimationFluxEvent : FEvent
    {
        [SerializeField]
        [Tooltip("The name of the animation in the spine file")]
        private string _animName = string.Empty;                // This is the name of the animation to play on track 0
        [SerializeField]
        private float _speed = 1.0f;                            // This is the animation speed
        [SerializeField]
        private float _startTime = 0.0f;                        // This is the time where the animation should start playing
        [SerializeField]
        [Tooltip("If true then the animation will loop until this event is over")]
        private bool _loop = false;                          // If true when we hit the end of the animation we will reset back to the start

        // Custom track entry to manipulate
        private TrackEntry _trackEntry = null;

        protected override void OnTrigger(float timeSinceTrigger)
        {
            if (_trackEntry != null)
            {
#if UNITY_EDITOR
                Debug.LogWarning("PlaySpineAnimationFluxEvent is being reused before OnStop was called!");
#endif

                OnStop();
            }

            SkeletonAnimation skeletonAnim = Owner.GetComponent<SkeletonAnimation>();
            if (skeletonAnim != null)
            {
                if (skeletonAnim.state == null)
                {
                    skeletonAnim.Reset();
                }

                _trackEntry = skeletonAnim.state.SetAnimation(0, _animName, _loop);

                _trackEntry.TimeScale = 0.0f;
                _trackEntry.Time = _startTime + timeSinceTrigger * _speed;
                
                skeletonAnim.UpdateSkeleton(0.0f);
                skeletonAnim.LateUpdate();
            }
        }

        protected override void OnFinish()
        {
            OnStop();
        }

        protected override void OnStop()
        {
            if (_trackEntry != null)
            {
                SkeletonAnimation skeletonAnim = Owner.GetComponent<SkeletonAnimation>();
                if (skeletonAnim != null)
                {
                    int i = 0;
                    TrackEntry cur = skeletonAnim.state.GetCurrent(i);

                    while (cur != null)
                    {
                        if (cur == _trackEntry)
                        {
                            skeletonAnim.state.ClearTrack(i);
                            break;
                        }

                        ++i;
                        cur = skeletonAnim.state.GetCurrent(i);
                    }
                }

                _trackEntry = null;
            }
        }

        protected override void OnUpdateEvent(float timeSinceTrigger)
        {
            if (_trackEntry == null)
            {
                OnTrigger(timeSinceTrigger);
            }

            if (_trackEntry != null)
            {
                _trackEntry.Time = _startTime + timeSinceTrigger * _speed;

                SkeletonAnimation skeletonAnim = Owner.GetComponent<SkeletonAnimation>();
                if (skeletonAnim != null)
                {
                    skeletonAnim.UpdateSkeleton(0.0f);
                    skeletonAnim.LateUpdate();
                }
            }
        }
    }
}
