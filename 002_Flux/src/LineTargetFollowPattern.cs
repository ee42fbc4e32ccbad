/*
 * Arranges the follow points in a row centred near the target along X or Z, lineSpacing apart,
 * each shifted by its own childOffsets entry. A point moves only when MakeTargetPointValid accepts
 * its destination.
 */
using UnityEngine;

public class LineTargetFollowPattern : TargetFollowPattern
{
	public enum LineDirection
	{
		X,
		Z
	}
	public LineDirection lineDirection;
	public float lineSpacing = 1;

	protected override void UpdateTargetPoints()
	{
		if(target != null)
		{
			float totalLength = lineSpacing*childPoints.Length;
			for(int i = 0;i < childPoints.Length;i++)
			{
				Vector3 destination = target.position;
				if(lineDirection == LineDirection.X)
				{
					// With 3 points and spacing 1, totalLength is 3 and the offsets are -1.5, -0.5
					// and 0.5, so the row's middle sits half a spacing on the negative side of the
					// target.
					destination.x += -totalLength*0.5f + lineSpacing*i;
				}
				else if(lineDirection == LineDirection.Z)
				{
					destination.z += -totalLength*0.5f + lineSpacing*i;
				}
				destination += childOffsets[i];
				// A rejected destination leaves that point where it was.
				if(MakeTargetPointValid(ref destination))
				{
					childPoints[i].position = destination;
				}
			}
		}
	}
}
