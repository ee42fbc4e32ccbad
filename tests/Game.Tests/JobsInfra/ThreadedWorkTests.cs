// J42: jobs queued on the PelsaVo pool run on its worker threads; the pooled threads take one
// callback at a time and never work on one object twice at once.
using System.Threading;
using PelsaVo;
using UnityEngine.StandIn;
using Xunit;

public class ThreadedWorkTests
{
	public ThreadedWorkTests()
	{
		PlayerLoop.Reset();
	}

	[Fact]
	public void QueuedJobsRunOnPoolThreadsUntilDone()
	{
		TestThreadedJob[] jobs = { new TestThreadedJob(), new TestThreadedJob() };
		using (LockThreadPool pool = new LockThreadPool(2))
		{
			pool.QueueUserWorkItems(jobs);
			// The 10-second limit covers the one-second sleep that each job reports in its
			// message.
			Assert.True(SpinWait.SpinUntil(() => jobs[0].IsDone && jobs[1].IsDone, 10000));
		}

		Assert.Equal("Starting test thread run... Slept for a 1 second... Finished", jobs[1].GetMessage());
		Assert.False(jobs[0].HasError);
	}

	[Fact]
	public void PooledThreadTakesOneCallbackAtATimeAndOneObjectOnlyOnce()
	{
		PooledThreadManager manager = PooledThreadManager.Instance;
		manager.Init(2);
		try
		{
			ManualResetEventSlim release = new ManualResetEventSlim();
			object skeleton = new object();
			int runs = 0;
			// This callback blocks on release, so its thread stays busy with skeleton while the
			// calls below run.
			PooledThread first = manager.TriggerThread(() => { Interlocked.Increment(ref runs); release.Wait(); }, skeleton);

			Assert.NotNull(first);
			// A second callback for an object that is already being worked on is refused with
			// null.
			Assert.Null(manager.TriggerThread(() => Interlocked.Increment(ref runs), skeleton));
			PooledThread second = manager.TriggerThread(() => Interlocked.Increment(ref runs), new object());
			Assert.NotSame(first, second);
			Assert.True(SpinWait.SpinUntil(() => !second.IsProcessing, 5000));
			// After second finishes, its thread is waiting again while first is still held, so one
			// thread waits.
			Assert.Equal(1, manager.WaitingThreadCount);

			release.Set();
			Assert.True(SpinWait.SpinUntil(() => !first.IsProcessing, 5000));
			Assert.Equal(2, runs);
			// Once free, the same object goes back to first's thread.
			Assert.Same(first, manager.TriggerThread(() => Interlocked.Increment(ref runs), skeleton));
			Assert.True(SpinWait.SpinUntil(() => runs == 3, 5000));
		}
		finally
		{
			// Stop, then wait for IsFinished, then Clear, so the singleton is empty before any
			// later Init.
			manager.Stop();
			Assert.True(SpinWait.SpinUntil(() => manager.IsFinished, 5000));
			manager.Clear();
		}
	}
}
