/*
 * Gives a UI Graphic its own material copy and drives that copy's _Overlay color, either directly
 * or through an unscaled LeanTween. The result reaches the rendered material through
 * GetModifiedMaterial on each UI material rebuild. tweenId remembers the running tween, so a new
 * transition or a direct SetColor cancels it and two tweens never run at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenColorOverlay : MonoBehaviour, IMaterialModifier
{
	private Graphic _cachedGraphic;
	private Material _instancedMaterial;
	private string[] shaderKeywords;

	public bool handleMaterialModifier = true;

	private bool m_DidEnable;
	private int tweenId = -1;
	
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
			}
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
		
		// The overlay starts as transparent white on each enable.
		_instancedMaterial.SetColor("_Overlay", new Color(1, 1, 1, 0));
		
		m_DidEnable = true;
		
	}
	
	public void TransitionColor(Color from, Color to, float time, float delay = 0f)
	{
		if (!m_DidEnable) OnEnable();
		// Nothing happens while the object is inactive in the hierarchy.
		if (_instancedMaterial != null && gameObject.activeInHierarchy) {

			// Cancels the earlier overlay tween by its id before starting another, leaving other
			// tweens on this object alone.
			LeanTween.cancel(gameObject, tweenId, false);

			LTDescr ltd = LeanTween.value(gameObject, delegate(Color val)
				{
					_instancedMaterial.SetColor("_Overlay", val);
					shaderKeywords = null;
					_cachedGraphic.SetMaterialDirty();
				},
				from, to, time)
				.setDelay(delay)
				.setIgnoreTimeScale(true)
				.setEase(LeanTweenType.easeOutQuad);

			tweenId = ltd.uniqueId;
		}
	}

	public void SetColor(Color clr)
	{
		if (!m_DidEnable) OnEnable();

		LeanTween.cancel(gameObject, tweenId, false);
		tweenId = -1;

		_instancedMaterial.SetColor("_Overlay", clr);
		shaderKeywords = null;
		_cachedGraphic.SetMaterialDirty();
	}
}
