// Stand-in for Unity's IMaterialModifier: a component that swaps the material a graphic draws with.
namespace UnityEngine.UI
{
	public interface IMaterialModifier
	{
		Material GetModifiedMaterial(Material baseMaterial);
	}
}
