/*
 * Component whose last awakened instance is exposed through a static Instance, cleared on destroy,
 * with a loading flag that is set and cleared within Start.
 */
using UnityEngine;

public class StartupDataLoader : MonoBehaviour
{
	private static StartupDataLoader inst = null;
	
	private bool isLoading = false;
	
	public StartupDataLoader()
	{
		
	}
	
	public static StartupDataLoader Instance{ get { return inst; } }
	
	void Awake()
	{
		inst = this;
	}
	
	void OnDestroy()
	{
		inst = null;
	}
	
	void Start()
	{
		this.StartLoading();
	}
	
	public bool IsLoading
	{
		get { return this.isLoading; }
	}
	
	private void StartLoading()
	{
		this.isLoading = true;

		this.isLoading = false;
	}
}
