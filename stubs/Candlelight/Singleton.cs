// Stand-in for the Candlelight library's Singleton<T>: one lazily made instance of a plain class.
namespace Candlelight
{
	public abstract class Singleton<T> where T : Singleton<T>, new()
	{
		private static T instance;

		public static T Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new T();
				}
				return instance;
			}
		}
	}
}
