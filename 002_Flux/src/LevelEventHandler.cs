/// <summary>
/// Told by LevelController when preloading starts and when the level has finished loading.
/// </summary>
public interface LevelEventHandler
{
	void PreloadingStarting();

	void LevelLoadComplete();
}
