using UnityEngine;

public class FormationWedge : Formation {
	
	// Wedge layout properties.
	public float unitSpacingX = 1f;
	public float unitSpacingZ = 1f;
	
	// Early-update is soldier slot offset. 
	
	protected override void UpdateOffsets() {
		
		// Get navbounds of destination.
		bool valid = false;
		float minDepth = 0f;
		float maxDepth = 0f;
		if (NavUtils.GetNavDepth(this.destination, int.MaxValue, 0.1f, out minDepth, out maxDepth)) {
			valid = true;
		}
		
		// Calculate offsets so soldiers can set destinations and avoid each other.
		int cur=0;
		int index=0;
		while(index < this.units.Count) {
			float z = 0.5f*cur; // always center on actual line depth, not position in the list
			// Row cur holds cur+1 units, so rows carry 1, 2, 3 … units forming a triangle.
			for (int j=0; j<cur+1 && index < this.units.Count; index++, j++) {
				Vector3 offset = Vector3.zero;
				offset.x = ((this.target!=null&&this.target.position.x>this.transform.position.x)?-1f:1f)*unitSpacingX*cur+randomOffsets[index].x;
				// Example: row 2 puts units at z −1, 0 and +1 with spacing 1.
				offset.z = -z + unitSpacingZ*(j%(cur+1))+randomOffsets[index].z;
				
				// Avoid stuff.
				if (this.destination.z+offset.z < minDepth) {
					offset.z = minDepth-this.destination.z;
				}
				else if (this.destination.z+offset.z > maxDepth) {
					offset.z = maxDepth-this.destination.z;
				}
				
				this.offsets[this.units[index]] = offset;
			}
			cur++;
		}
	}
	
	protected override float GetMaxBoundsX() {
		if(units.Count==0)
			return 1f;
		if(units.Count==1)
			return unitSpacingX*1.1f; // visual overshoot
		// The row count of a triangular layout is (−1 + √(1 + 8n))/2; 3 units give 2 rows, times
		// 1.1 = 1.1.
		return (-1f+Mathf.Sqrt(1f+8f*units.Count)) *0.55f;
	}
}
