/*
 * Gives a UI Graphic its own material copy and sets its _HueChange, _SatChange, _ValueChange and
 * _MonochromeFactor values, either at once or through unscaled ease-out LeanTween tweens. Each
 * change clears the cached keywords and marks the material dirty. The next UI rebuild then calls
 * GetModifiedMaterial, which copies the instance's keywords and properties onto the material being
 * rendered. Setters and tweens run OnEnable first if it has not run yet, and the component also
 * runs in edit mode.
 */
using UnityEngine.UI;
using UnityEngine;

[ExecuteInEditMode]
public class ScreenHueSaturation : MonoBehaviour, IMaterialModifier
{
	private Graphic _cachedGraphic;
	private Material _instancedMaterial;
	private string[] shaderKeywords;
	
	public bool handleMaterialModifier = true;
	public bool liveUpdate = true;
	
	private bool m_DidEnable;
	
	public Material GetModifiedMaterial(Material baseMaterial)
	{
		// When no instance exists yet, this logs a warning instead of caching keywords and then
		// returns the base material unchanged.
		if (handleMaterialModifier && shaderKeywords == null)
		{
			// just copied the shader keywords here from the shader iself - if this doesn't work on a certain platform, add the keywords here.
			if (_instancedMaterial == null)
				Debug.LogWarning("I need a material reference!", this);
			else
				shaderKeywords = _instancedMaterial.shaderKeywords;
		}
		
		if (handleMaterialModifier && _instancedMaterial != null) {
			baseMaterial.shaderKeywords = shaderKeywords;
			if (baseMaterial != _instancedMaterial)
				baseMaterial.CopyPropertiesFromMaterial(_instancedMaterial);
		}
			
		return baseMaterial;
	}
	
	void OnEnable() 
	{
		_cachedGraphic = GetComponent<Graphic>();
		Material srcMat = _cachedGraphic.material;
		//duplicate the material
		_instancedMaterial = new Material(srcMat);
		_cachedGraphic.material = _instancedMaterial;
		
		m_DidEnable = true;
	}

	public void TransitionHSV(Vector3 from, Vector3 to, float time, float delay = 0f)
	{
		if (!m_DidEnable) OnEnable();
		// Tweens are skipped while the object is inactive in the hierarchy. The Vector3 carries
		// the hue, saturation and value changes in x, y and z.
		if (_instancedMaterial != null && gameObject.activeInHierarchy) {
			LeanTween.value(gameObject, delegate(Vector3 val)
				{
					_instancedMaterial.SetFloat("_HueChange", val.x);
					_instancedMaterial.SetFloat("_SatChange", val.y);
					_instancedMaterial.SetFloat("_ValueChange", val.z);
					shaderKeywords = null;
					_cachedGraphic.SetMaterialDirty();
				},
				from, to, time)
				.setDelay(delay)
				.setIgnoreTimeScale(true)
				.setEase(LeanTweenType.easeOutQuad);
		}
	}


	public void TransitionMonochrome(float from, float to, float time, float delay = 0f)
	{
		if (!m_DidEnable) OnEnable();
		if (_instancedMaterial != null && gameObject.activeInHierarchy) {
			LeanTween.value(gameObject, delegate(float val)
				{
					_instancedMaterial.SetFloat("_MonochromeFactor", val);
					shaderKeywords = null;
					_cachedGraphic.SetMaterialDirty();
				},
				from, to, time)
				.setDelay(delay)
				.setIgnoreTimeScale(true)
				.setEase(LeanTweenType.easeOutQuad);
		}
	}

	public void SetHSV(Vector3 v)
	{
		if (!m_DidEnable) OnEnable();
		_instancedMaterial.SetFloat("_HueChange", v.x);
		_instancedMaterial.SetFloat("_SatChange", v.y);
		_instancedMaterial.SetFloat("_ValueChange", v.z);
		shaderKeywords = null;
		_cachedGraphic.SetMaterialDirty();
	}

	public void SetMonochrome(float f)
	{
		if (!m_DidEnable) OnEnable();
		_instancedMaterial.SetFloat("_MonochromeFactor", f);
		shaderKeywords = null;
		_cachedGraphic.SetMaterialDirty();
	}
}
