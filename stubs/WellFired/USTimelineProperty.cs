// Stand-in for WellFired uSequencer's property timeline and its keyed curves (the data the files read and edit).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WellFired
{
	public enum PropertyTypeInfo
	{
		Vec3
	}

	public class USTimelineProperty : MonoBehaviour
	{
		public List<USPropertyInfo> Properties = new List<USPropertyInfo>();
	}

	[Serializable]
	public class USPropertyInfo
	{
		public PropertyTypeInfo PropertyType;
		public string ComponentType;
		public string propertyName;
		public List<USInternalCurve> curves = new List<USInternalCurve>();
	}

	[Serializable]
	public class USInternalCurve
	{
		public List<USInternalKeyframe> Keys = new List<USInternalKeyframe>();
	}

	[Serializable]
	public class USInternalKeyframe
	{
		public float Value;
	}
}
