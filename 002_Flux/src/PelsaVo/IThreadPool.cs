using System.Collections;

namespace PelsaVo
{
	/// <summary>
	/// A pool that runs ThreadedJobs on worker threads.
	/// </summary>
	public interface IThreadPool
	{
		int ConcurrencyLevel { get; }

		void QueueUserWorkItem(ThreadedJob job);

		void QueueUserWorkItems(ThreadedJob[] jobs);

		void QueueUserWorkItems(IEnumerable jobs);
	}
}
