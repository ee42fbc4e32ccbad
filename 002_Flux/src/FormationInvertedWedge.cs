using UnityEngine;

public class FormationInvertedWedge : Formation {
	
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
		// Each line holds two units, and line z spread shrinks as cur grows, narrowing the rear.
		int linePopulation = this.units.Count/2;
		while(index < this.units.Count) {
			float z = 0.5f*(linePopulation-cur); // always center on actual line depth, not position in the list
			for (int j=0; j<2 && index < this.units.Count; index++, j++) {
				Vector3 offset = Vector3.zero;
				offset.x = ((this.target!=null&&this.target.position.x>this.transform.position.x)?-1f:1f)*unitSpacingX*cur+randomOffsets[index].x;
				// Example: 6 units give linePopulation 3, so line 0 places units at z −1.5 and
				// +1.5.
				offset.z = -z + unitSpacingZ*(linePopulation-cur)*j+randomOffsets[index].z;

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
		// Solves n(n+1)/2 = count for the row count; 6 units give (−1 + 7)*0.55 = 3.3.
		return (-1f+Mathf.Sqrt(1f+8f*units.Count)) *0.55f;
	}
}
