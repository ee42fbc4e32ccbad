// Stand-in for Unity's LayerMask: a 32-bit layer mask, and the layer names. The project's own layers
// (set in its project settings, which are not in the files) get the free numbers 8..31 in the order
// they are first named.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		int m_Mask;

		static readonly List<string> names = new List<string>(new string[32]);

		static LayerMask()
		{
			names[0] = "Default";
			names[1] = "TransparentFX";
			names[2] = "Ignore Raycast";
			names[4] = "Water";
			names[5] = "UI";
		}

		public static implicit operator int(LayerMask mask) => mask.m_Mask;
		public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
			{
				return -1;
			}
			int i = names.IndexOf(layerName);
			if (i >= 0)
			{
				return i;
			}
			for (i = 8; i < 32; i++)
			{
				if (names[i] == null)
				{
					names[i] = layerName;
					return i;
				}
			}
			return -1;
		}

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string n in layerNames)
			{
				int layer = NameToLayer(n);
				if (layer >= 0)
				{
					mask |= 1 << layer;
				}
			}
			return mask;
		}
	}
}
