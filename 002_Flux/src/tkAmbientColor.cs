/*
 * Tints a tk2dSprite by multiplying tintColor with an ambient color read from the CameraSystem
 * singleton. This runs on Start, on spawn, and every frame when updateEveryFrame is set.
 */
using UnityEngine;

public class tkAmbientColor : MonoBehaviour
{
	public tk2dSprite	sprite = null;
	public bool			updateEveryFrame = false;
	public Color 		tintColor = Color.white;
	public bool useEffectAmbient = true;

	
	void Start()
	{
		UpdateSpriteColor();
	}
	
	void OnSpawned()
	{
		UpdateSpriteColor();
	}
	
	void Update()
	{
		if(updateEveryFrame)
			UpdateSpriteColor();
	}
	
	void UpdateSpriteColor()
	{
		if(sprite != null && CameraSystem.Instance != null)
		{
			// The effect ambient wins when enabled. Otherwise the object's layer picks the
			// ambient, and on any other layer the sprite color is left unchanged.
			if(useEffectAmbient)
				sprite.color = CameraSystem.Instance.effectAmbient * tintColor;
			else if(gameObject.layer == LayerMask.NameToLayer("Default"))
				sprite.color = CameraSystem.Instance.backgroundAmbient * tintColor;
			else if(gameObject.layer == LayerMask.NameToLayer("Battlefield"))
				sprite.color = CameraSystem.Instance.battlefieldAmbient * tintColor;
			else if(gameObject.layer == LayerMask.NameToLayer("Foreground"))
				sprite.color = CameraSystem.Instance.foregroundAmbient * tintColor;
		}
	}
}
