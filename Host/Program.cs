// The start: does the Unity player's part (see README). Filled in by the start issue.
public static class Program
{
	public static int Main(string[] args)
	{
		return 0;
	}
}
