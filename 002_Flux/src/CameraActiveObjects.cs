/*
 * Each frame while the HUD is active, switches listed objects on or off by comparing a horizontal
 * span around each one with the camera's horizontal bounds, and draws those spans as gizmos when
 * the component is selected.
 */
using UnityEngine;

public class CameraActiveObjects : MonoBehaviour {

    /// <summary>
    /// A span is centred at obj.position.x + offsetX and is offsetWidth wide, so the default covers
    /// 5 units either side.
    /// </summary>
    [System.Serializable]
    public class ManagedObject {
        public Transform obj;
        public float offsetX;
        public float offsetWidth = 10.0f;
    }

    public ManagedObject[] managedObjects;

	// Update is called once per frame
	void Update () 
    {
        if (managedObjects != null && CameraSystem.Instance != null && LevelController.Instance.HUDActive)
        {
	        // x is used as the left edge and y as the right edge of the visible range.
	        Vector2 camBounds = CameraSystem.Instance.GetCameraBounds(1.0f);

            for (int i = 0; i < managedObjects.Length; i++ )
            {
                float oMin = managedObjects[i].obj.position.x + managedObjects[i].offsetX - managedObjects[i].offsetWidth * 0.5f;
                float oMax = managedObjects[i].obj.position.x + managedObjects[i].offsetX + managedObjects[i].offsetWidth * 0.5f;

                // Example: an object at x 20 with offsetX 2 and width 10 has span 17..27; with
                // bounds 0..15 both ends lie right of 15, so it is deactivated. An object that is
                // already inactive falls through to the overlap test below, which fails, so it
                // stays off.
                if ((oMin < camBounds.x && oMax < camBounds.x) || (oMin > camBounds.y && oMax > camBounds.y))
                {
                    if (managedObjects[i].obj.gameObject.activeSelf)
                    {
                        managedObjects[i].obj.gameObject.SetActive(false);
                        continue;
                    }
                }
                // Active when either end lies inside the bounds or the span covers them entirely;
                // with bounds 10..25 the span 17..27 has its lower end inside, so the object is
                // turned on.
                if ((oMin >= camBounds.x && oMin <= camBounds.y) || (oMax >= camBounds.x && oMax <= camBounds.y) || (oMin < camBounds.x && oMax > camBounds.y))
                {
                    if (!managedObjects[i].obj.gameObject.activeSelf)
                    {
                        managedObjects[i].obj.gameObject.SetActive(true);
                    }
                }
            }
        }
	}

    void OnDrawGizmosSelected() 
    {
        Gizmos.color = Color.white;
        if (managedObjects != null)
        {
            for (int i = 0; i < managedObjects.Length; i++)
            {
                Gizmos.DrawWireSphere(managedObjects[i].obj.position + Vector3.right * managedObjects[i].offsetX, 0.5f);
                Gizmos.DrawLine(managedObjects[i].obj.position + Vector3.right * managedObjects[i].offsetX, managedObjects[i].obj.position + Vector3.right * managedObjects[i].offsetX - Vector3.right * managedObjects[i].offsetWidth * 0.5f);
                Gizmos.DrawLine(managedObjects[i].obj.position + Vector3.right * managedObjects[i].offsetX, managedObjects[i].obj.position + Vector3.right * managedObjects[i].offsetX + Vector3.right * managedObjects[i].offsetWidth * 0.5f);
            }
        }
    }
}
