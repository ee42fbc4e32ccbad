/*
 * Holds an ordered list of material overrides and resolves each material slot by scanning that
 * list front to back. Ids come from a counter that never resets, even on ClearAll, so ids are not
 * reused. Sorting by priority happens only when NotifyUpdated is called with resortList true.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SkeletonMaterialOverrideManager
{
	private int nextId;
	private List<MaterialOverride> overrides = new List<MaterialOverride>();

	public bool HasOverrides { get { return overrides != null && overrides.Count > 0; } }
	public int OverrideCount { get { return overrides.Count; } }

	public MaterialOverride AddMaterialOverride()
	{
		MaterialOverride mo = new MaterialOverride();
		mo.id = nextId;
		++nextId;
		mo.priority = 0;
		mo.materials = new List<Material>();
		overrides.Add(mo);
		return mo;
	}

	public void SetMaterialOverride(int id, Material[] mats)
	{
		for(int i = 0; i < overrides.Count; ++i) {
			if(overrides[i].id == id) {
				overrides[i].materials.Clear();
				overrides[i].materials.AddRange(mats);
			}
		}
	}

	public MaterialOverride FindMaterialOverride(int id)
	{
		for(int i = 0; i < overrides.Count; ++i) {
			if(overrides[i].id == id) {
				return overrides[i];
			}
		}
		return null;
	}

	public bool HasMaterialOverride(int id)
	{
		for(int i = 0; i < overrides.Count; ++i) {
			if(overrides[i].id == id) {
				return true;
			}
		}
		return false;
	}

	public void RemoveMaterialOverride(MaterialOverride mo)
	{
		overrides.Remove(mo);
	}

	public void ClearAll()
	{
		overrides.Clear();
	}

	public void NotifyUpdated(MaterialOverride mo, bool resortList = false)
	{
		if(resortList) {
			overrides.Sort((MaterialOverride mo1, MaterialOverride mo2) => {
				// Ascending order, so an override with priority 0 is consulted before one with
				// priority 5.
				return mo1.priority - mo2.priority;
			});
		}
	}

	public Material GetMaterial(int index)
	{
		for(int i = 0; i < overrides.Count; ++i) {
			// The first override with a long enough list wins: with material lists of length 1 and
			// 3, index 2 comes from the second.
			if(index < overrides[i].materials.Count) {
				return overrides[i].materials[index];
			}
		}
		return null;
	}

	public void CopyTo(Material[] destMaterials)
	{
		for(int i = 0; i < destMaterials.Length; ++i) {
			// Slots that no override reaches become null.
			destMaterials[i] = GetMaterial(i);
		}
	}

	public class MaterialOverride
	{
		public List<Material> materials;
		public int priority;
		public int id;
	}
}
