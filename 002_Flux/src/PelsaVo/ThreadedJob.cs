/*
 * Base job for the thread pool. Run calls the overridable RunImpl and sets IsDone once it returns.
 */
namespace PelsaVo
{
	public class ThreadedJob
	{
		/// <summary>
		/// Volatile so that a thread polling IsDone sees the completion set by the worker.
		/// </summary>
		protected volatile bool _isDone;
		protected bool _hasError;
		protected bool _canRun = true;
		
		public ThreadedJob()
		{
		}
		
		public bool IsDone {
			get {
				return _isDone;
			}
		}
		
		public bool CanRun {
			get {
				return _canRun;
			}
		}
		
		public bool HasError {
			get {
				return _hasError;
			}
		}
		
		public virtual string GetErrorMessage()
		{
			return string.Empty;
		}
		
		public void Run()
		{
			_isDone = false;
			RunImpl();
			_isDone = true;
		}
		
		protected virtual void RunImpl()
		{
		}
	}
}
