/*
 * Gives a UI Graphic its own copy of its material and animates that copy's _Strength and _Overlay
 * values through LeanTween, ignoring time scale. OnEnable makes the copy, and every setter or
 * tween runs OnEnable first if it has not run yet. Each change clears the cached keyword list and
 * marks the Graphic's material dirty. That makes the UI rebuild call GetModifiedMaterial, which
 * copies the instance's keywords and properties onto the material about to be rendered.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenAlphaReveal : MonoBehaviour, IMaterialModifier
{
	private Graphic _cachedGraphic;
	private Material _instancedMaterial;
	private string[] shaderKeywords;

	public bool handleMaterialModifier = true;
	public bool clearStrengthOnEnable = true;
	
	private bool m_DidEnable;
	
	/// <summary>
	/// Keywords are re-read from the instance only after a change has reset them to null. The
	/// render queue is copied too, so the rendered material sorts like the instance.
	/// </summary>
	public Material GetModifiedMaterial(Material baseMaterial)
	{
		if (handleMaterialModifier && shaderKeywords == null)
		{
			// just copied the shader keywords here from the shader iself - if this doesn't work on a certain platform, add the keywords here.
			shaderKeywords = _instancedMaterial != null ? _instancedMaterial.shaderKeywords : null;
		}
		
		if (handleMaterialModifier && _instancedMaterial != null) {
			baseMaterial.shaderKeywords = shaderKeywords;
			if (baseMaterial != _instancedMaterial) {
				baseMaterial.CopyPropertiesFromMaterial(_instancedMaterial);
				baseMaterial.renderQueue = _instancedMaterial.renderQueue;
			}
		}
		return baseMaterial;
	}
	
	/// <summary>
	/// Replacing the Graphic's material with a fresh copy keeps the tweens from changing the shared
	/// asset. With clearStrengthOnEnable set, strength restarts at 0 on every enable.
	/// </summary>
	void OnEnable() 
	{
		_cachedGraphic = GetComponent<Graphic>();
		Material srcMat = _cachedGraphic.material;
		//duplicate the material
		_instancedMaterial = new Material(srcMat);
		_cachedGraphic.material = _instancedMaterial;
		if (clearStrengthOnEnable) {
			_instancedMaterial.SetFloat("_Strength", 0);
			shaderKeywords = null;
					_cachedGraphic.SetMaterialDirty();
		}
		
		m_DidEnable = true;
		
	}
	
	public void TransitionAlpha(float from, float to, float time, float delay = 0f)
	{
		if (!m_DidEnable) OnEnable();
		if (_instancedMaterial != null) {
			LeanTween.value(gameObject, delegate(float val)
				{
					_instancedMaterial.SetFloat("_Strength", val);
					shaderKeywords = null;
					_cachedGraphic.SetMaterialDirty();
				},
				from, to, time)
				.setDelay(delay)
				.setIgnoreTimeScale(true)
				.setEase(LeanTweenType.easeOutQuad);
		} else {
			Debug.LogError("Instance material is null!");
		}
	}
	
	public void TransitionColor(Color from, Color to, float time, float delay = 0f)
	{
		if (!m_DidEnable) OnEnable();
		if (_instancedMaterial != null) {
			LeanTween.value(gameObject, delegate(Color val)
				{
					_instancedMaterial.SetColor("_Overlay", val);
					shaderKeywords = null;
					_cachedGraphic.SetMaterialDirty();
				},
				from, to, time)
				.setDelay(delay)
				.setIgnoreTimeScale(true)
				.setEase(LeanTweenType.easeOutQuad);
		} else {
			Debug.LogError("Instance material is null!");
		}
	}
	
	public void SetColor(Color clr)
	{
		if (!m_DidEnable) OnEnable();
		if (_instancedMaterial != null) {
			_instancedMaterial.SetColor("_Overlay", clr);
			shaderKeywords = null;
			_cachedGraphic.SetMaterialDirty();
		} else {
			Debug.LogError("Instance material is null!");
		}
	}
	
	public void SetAlpha(float f)
	{
		if (!m_DidEnable) OnEnable();
		if (_instancedMaterial != null) {
			_instancedMaterial.SetFloat("_Strength", f);
			shaderKeywords = null;
			_cachedGraphic.SetMaterialDirty();
		} else {
			Debug.LogError("Instance material is null!");
		}
	}
}
