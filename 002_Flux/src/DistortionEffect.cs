using UnityEngine;

/// <summary>
/// Attach this script to the camera.
/// </summary>

[ExecuteInEditMode]
[RequireComponent (typeof(Camera))]
public class DistortionEffect : MonoBehaviour
{
	public Shader shader;
	public float distortionStrength = 1f;
	private Material _material;
	
	/// <summary>
	/// Returns the distortion material. Will auto-create it if it's not present.
	/// </summary>
	
	protected Material Material
	{
		get
		{
			// Created lazily on first use and hidden from the scene so it is not saved with it.
			// OnDisable is its only release.
			if (_material == null)
			{
				_material = new Material(shader);
				_material.hideFlags = HideFlags.HideAndDontSave;
			}
			return _material;
		}
	}
	
	/// <summary>
	/// Process the image on the GPU.
	/// </summary>
	
	void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		// With no shader the pass does no Blit, so nothing is written to the destination.
		if (shader == null) return;
		
		Material mat = Material;
		mat.SetFloat("_DistortionStrength", distortionStrength);

		Graphics.Blit(source, destination, mat);
	}
	
	/// <summary>
	/// Clean up.
	/// </summary>
	
	void OnDisable ()
	{
		if ( _material )
		{
			// DestroyImmediate is used because this also runs in edit mode, where Destroy is not
			// allowed.
			DestroyImmediate( _material );
			_material = null;
		}
	}
}
