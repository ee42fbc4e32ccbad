// Stand-in for the Spine runtime's CurveTimeline and TranslateTimeline: keys of time, x, y for one bone.
namespace Spine
{
	public abstract class CurveTimeline : Timeline
	{
		protected CurveTimeline(int frameCount)
		{
		}

		/// <summary>Eased percent of a segment. Curve data comes only with exported skeletons, which
		/// are not here, so every segment is linear.</summary>
		public float GetCurvePercent(int frameIndex, float percent)
		{
			return percent;
		}
	}

	public class TranslateTimeline : CurveTimeline
	{
		public int boneIndex;
		public float[] frames;

		public TranslateTimeline(int frameCount) : base(frameCount)
		{
			typeFlag = TimelineType.Translate;
			frames = new float[frameCount * 3];
		}

		/// <summary>Redundant when every key holds the same x and y, so applying it once is enough.</summary>
		public override bool IsRedundant()
		{
			for (int i = 3; i < frames.Length; i += 3)
			{
				if (frames[i + 1] != frames[1] || frames[i + 2] != frames[2])
					return false;
			}
			return true;
		}
	}
}
