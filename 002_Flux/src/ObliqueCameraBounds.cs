/*
 * When selected, draws two parallel lines along z, each width long, at x offsets of -10 and +10
 * from this object.
 */
using UnityEngine; 

public class ObliqueCameraBounds : MonoBehaviour 
{ 
     public float width; 
     public void OnDrawGizmosSelected()
     { 
          Gizmos.DrawLine(transform.position - new Vector3(10, 0, width/2), transform.position + new Vector3(-10, 0, width/2)); 
          Gizmos.DrawLine(transform.position - new Vector3(-10, 0, width/2), transform.position + new Vector3(10, 0, width/2)); 
     } 
} 
