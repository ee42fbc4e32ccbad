using UnityEngine;

public class SetUpPhysics : MonoBehaviour 
{
    public RaycastCharacterController character;
    public float gravity = -12;						// Sets the world gravity
    public float timeScale = 1.2f;					// Sets the timescale of the game
    public int[] ignoreColliderLayers = new int[] { 2 };    // You can put one int in here for each layer you want to monitor between all colliders of that layer number (this slows down physics massively so it is recommended you put few/one layer number in here

    /// <summary>
    /// Runs once, before the first frame update. It overwrites the project's gravity and time
    /// scale.
    /// </summary>
    void Start()
    {
        Physics.gravity = new Vector3 (0,gravity,0);

        foreach (int layer in ignoreColliderLayers)
        {
            // Layers 0 and 2 are Unity's built-in Default and Ignore Raycast layers.
            Physics.IgnoreLayerCollision(0, layer);
            Physics.IgnoreLayerCollision(2, layer);

            for (int i = 0; i < character.backgroundLayerNames.Length; i++)
            {
                Physics.IgnoreLayerCollision(LayerMask.NameToLayer(character.backgroundLayerNames[i]), layer);
            }

            Physics.IgnoreLayerCollision(character.passThroughLayer, layer);
            Physics.IgnoreLayerCollision(character.climableLayer, layer);
        }

		// A value of 1.2 makes game time run 20% faster than real time.
		Time.timeScale = timeScale;
    }
}
