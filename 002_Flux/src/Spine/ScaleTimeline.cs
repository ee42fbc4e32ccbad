/*
 * Drives a bone's scale from keyed time, x, y triples, blending the bone by alpha toward its setup
 * scale multiplied by the keyed factors.
 */
namespace Spine {
	public class ScaleTimeline : TranslateTimeline {

		public ScaleTimeline (int frameCount) : base(frameCount)
		{
			this.typeFlag = TimelineType.Scale;
		}

		public void Apply (Skeleton skeleton, float lastTime, float time, ExposedList<Event> firedEvents, float alpha) {
			var frames = this.frames;
			if (time < frames[0]) return; // Time is before first frame.

			// An out-of-range bone index returns without changing anything.
			if( this.boneIndex >= skeleton.bones.Count || this.boneIndex < 0 )
				return;

			Bone bone = skeleton.bones.Items[this.boneIndex];
			// Past the last key, the final x and y factors hold; alpha 1 sets the scale outright,
			// and alpha 0 leaves it unchanged.
			if (time >= frames[frames.Length - 3]) { // Time is after last frame.
				bone.scaleX += (bone.data.scaleX * frames[frames.Length - 2] - bone.scaleX) * alpha;
				bone.scaleY += (bone.data.scaleY * frames[frames.Length - 1] - bone.scaleY) * alpha;
				return;
			}

			// Interpolate between the previous frame and the current frame.
			int frame = frames.Length < 5 ?
				Animation.linearSearch(frames, time, 3) :
				Animation.binarySearch(frames, time, 3,
							UnityEngine.Mathf.FloorToInt((frames.Length - 3) * (time / frames[frames.Length - 3]))) ;
			
			float prevX = frames[frame - 2];
			float prevY = frames[frame - 1];
			float frameTime = frames[frame];
			// Gives the fraction between the previous and next key times; for example, keys at 1.0
			// and 2.0 with time 1.25 give 1 - (-0.75 / -1) = 0.25.
			float percent = 1 - (time - frameTime) / (frames[frame - 3] - frameTime);

			percent = GetCurvePercent(frame / 3 - 1, percent < 0 ? 0 : percent > 1 ? 1 : percent);

			bone.scaleX += (bone.data.scaleX * (prevX + (frames[frame + 1] - prevX) * percent) - bone.scaleX) * alpha;
			bone.scaleY += (bone.data.scaleY * (prevY + (frames[frame + 2] - prevY) * percent) - bone.scaleY) * alpha;
		}

	}


}
