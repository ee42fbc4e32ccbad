namespace Spine {
	public abstract class Timeline {

		public enum TimelineType
		{
			Translate, Rotate, Scale, Color, Attachment, Event, DrawOrder, FFD, IKConstraint, FlipX, FlipY
		}

		// type identifier protected to allow synchronization with JSON loages
		protected TimelineType typeFlag = TimelineType.Rotate;

		protected Timeline ()
		{
		}

		/// <summary>
		/// Defaults to Rotate unless a subclass constructor sets typeFlag, as ScaleTimeline does.
		/// </summary>
		public Timeline.TimelineType TypeFlag {
			get {
				return typeFlag;
			}
		}

		abstract public bool IsRedundant();
	}

}
