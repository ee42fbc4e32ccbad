/// <summary>
/// State shown and hidden by toggling this component's enabled flag.
/// </summary>
public class UIStateComponent : UIState
{
	public override void Show()
	{
		base.Show();
		enabled = true;
	}

	public override void Hide()
	{
		enabled = false;
		base.Hide();
	}
}
