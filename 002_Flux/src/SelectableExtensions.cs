using UnityEngine.UI;

/// <summary>
/// Edits a Selectable's explicit navigation links. Navigation is a struct, so each call reads it,
/// changes the copy and writes it back.
/// </summary>
public static class SelectableExtensions
{
	/// <summary>
	/// Sets all four links and makes the navigation explicit; null leaves no link that way.
	/// </summary>
	public static void SetNavigation(this Selectable selectable, Selectable up, Selectable down, Selectable left, Selectable right)
	{
		Navigation nav = selectable.navigation;
		nav.mode = Navigation.Mode.Explicit;
		nav.selectOnUp = up;
		nav.selectOnDown = down;
		nav.selectOnLeft = left;
		nav.selectOnRight = right;
		selectable.navigation = nav;
	}

	/// <summary>
	/// Removes all four links, keeping the mode.
	/// </summary>
	public static void ClearNavigation(this Selectable selectable)
	{
		Navigation nav = selectable.navigation;
		nav.selectOnUp = null;
		nav.selectOnDown = null;
		nav.selectOnLeft = null;
		nav.selectOnRight = null;
		selectable.navigation = nav;
	}

	public static void SetNavigationMode(this Selectable selectable, Navigation.Mode mode)
	{
		Navigation nav = selectable.navigation;
		nav.mode = mode;
		selectable.navigation = nav;
	}

	public static void SetOnUp(this Selectable selectable, Selectable target)
	{
		Navigation nav = selectable.navigation;
		nav.selectOnUp = target;
		selectable.navigation = nav;
	}

	public static void SetOnDown(this Selectable selectable, Selectable target)
	{
		Navigation nav = selectable.navigation;
		nav.selectOnDown = target;
		selectable.navigation = nav;
	}

	public static void SetOnLeft(this Selectable selectable, Selectable target)
	{
		Navigation nav = selectable.navigation;
		nav.selectOnLeft = target;
		selectable.navigation = nav;
	}

	public static void SetOnRight(this Selectable selectable, Selectable target)
	{
		Navigation nav = selectable.navigation;
		nav.selectOnRight = target;
		selectable.navigation = nav;
	}
}
