/// <summary>
/// Work a level load waits for: started with Load, stopped with Cancel, done when IsComplete.
/// </summary>
public interface LevelLoadingOperation
{
	void Load();

	void Cancel();

	bool IsComplete();
}
