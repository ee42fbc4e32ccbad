/// <summary>
/// State shown and hidden by activating or deactivating its GameObject, each step switchable off
/// through its flag.
/// </summary>
public class UIStateGameObject : UIState
{

	#region Public Vars
	public bool setActiveOnShow = true;
	public bool setInactiveOnHide = true;
	#endregion

	public override void Show()
	{
		base.Show();
        if( setActiveOnShow )
            gameObject.SetActive(true);
	}

	public override void Hide()
	{
        if( setInactiveOnHide )
            gameObject.SetActive(false);
		base.Hide();
	}
}
