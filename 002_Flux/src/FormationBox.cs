using UnityEngine;

public class FormationBox : Formation {
	
	// Box layout properties.
	public int unitsPerRow = 3;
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
		// Centres each row on the destination: 3 per row puts z at −1, 0 and +1.
		float z = 0.5f*(unitsPerRow-1);

		// Calculate offsets so soldiers can set destinations and avoid each other.
		for (int i=0; i<this.units.Count; i++) {
			int cur = i/unitsPerRow;
			// box formation, switches shield position when hero is left or right of the line
			Vector3 offset = Vector3.zero;
			offset.x = ((this.target!=null&&this.target.position.x>this.transform.position.x)?-1f:1f)*unitSpacingX*cur+randomOffsets[i].x;
			offset.z = -z + unitSpacingZ*(i%unitsPerRow) + randomOffsets[i].z;

            // Avoid stuff.
            if (this.destination.z+offset.z < minDepth) {
				offset.z = minDepth-this.destination.z;
			}
			else if (this.destination.z+offset.z > maxDepth) {
				offset.z = maxDepth-this.destination.z;
			}

            this.offsets[this.units[i]] = offset;
		}
	}

	protected override float GetMaxBoundsX() {
		// Example: 7 units, 3 per row, spacing 1 gives (1 + 2)*1.1 = 3.3.
		return Mathf.Max(0, unitSpacingX + unitSpacingX*((units.Count-1)/unitsPerRow)) * 1.1f; // visual overshoot
	}
}
