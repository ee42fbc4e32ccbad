/*
 * Runs jobs on a fixed number of worker threads that share one queue, and that queue also serves
 * as the lock and wait object. The threads start on the first queue call. Each one loops: it takes
 * a job under the lock, sleeps while the queue is empty, and runs the job outside the lock.
 * Dispose raises a shutdown flag, wakes the sleeping threads and joins all of them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Threading;

namespace PelsaVo
{
	public class LockThreadPool : IThreadPool, IDisposable
	{
		private readonly int m_concurrencyLevel;
		private readonly Queue<ThreadedJob> m_queue = new Queue<ThreadedJob>();
		private Thread[] m_threads;
		/// <summary>
		/// Counts the workers blocked in Monitor.Wait. Producers pulse only when this count is
		/// above zero.
		/// </summary>
		private int m_threadsWaiting;
		private bool m_shutdown;
		
		public LockThreadPool() : this(Environment.ProcessorCount)
		{
		}
		
		public LockThreadPool(int concurrencyLevel)
		{
			if (concurrencyLevel <= 0) {
				throw new ArgumentOutOfRangeException("concurrencyLevel");
			}
			m_concurrencyLevel = concurrencyLevel;
			// Demands infrastructure security permission up front, so construction throws where
			// that permission is denied.
			new SecurityPermission(SecurityPermissionFlag.Infrastructure).Demand();
		}
		
		public int ConcurrencyLevel {
			get {
				return m_concurrencyLevel;
			}
		}
		
		public void QueueUserWorkItem(ThreadedJob job)
		{
			EnsureStarted();
			lock (m_queue) {
				m_queue.Enqueue(job);
				if (m_threadsWaiting > 0) {
					Monitor.Pulse(m_queue);
				}
			}
		}
		
		public void QueueUserWorkItems(ThreadedJob[] jobs)
		{
			EnsureStarted();
			lock (m_queue) {
				for (int i = 0; i < jobs.Length; i++) {
					// Jobs whose CanRun is false are left out of the queue.
					if (jobs[i].CanRun) {
						m_queue.Enqueue(jobs[i]);
					}
				}
				// PulseAll wakes every sleeper for the batch; workers that are still
				// running pick up the rest when they next take the lock.
				if (m_threadsWaiting > 0) {
					Monitor.PulseAll(m_queue);
				}
			}
		}
		
		public void QueueUserWorkItems(IEnumerable jobs)
		{
			EnsureStarted();
			lock (m_queue) {
				IEnumerator enumerator = jobs.GetEnumerator();
				while (enumerator.MoveNext()) {
					var job = enumerator.Current as ThreadedJob;
					if (job.CanRun) {
						m_queue.Enqueue(job);
					}
				}
				if (m_threadsWaiting > 0) {
					Monitor.PulseAll(m_queue);
				}
			}
		}
		
		private void EnsureStarted()
		{
			// Double-checked start. The outer test skips the lock once threads exist, and the
			// inner test keeps two racing callers from both creating threads.
			if (m_threads == null) {
				lock (m_queue) {
					if (m_threads == null) {
						m_threads = new Thread[m_concurrencyLevel];
						for (int i = 0; i < m_threads.Length; i++) {
							m_threads[i] = new Thread(DispatchLoop);
							m_threads[i].IsBackground = false;
							m_threads[i].Priority = ThreadPriority.Highest;
							m_threads[i].Start();
						}
					}
				}
			}
		}
		
		private void DispatchLoop()
		{
			while (true) {
				ThreadedJob job = null;
				lock (m_queue) {
					if (m_shutdown) {
						break;
					}
					// This is a loop rather than an if because a woken thread may find that
					// another worker emptied the queue before it got the lock back.
					while (m_queue.Count == 0) {
						m_threadsWaiting++;
						try {
							Monitor.Wait(m_queue);
						}
						finally {
							m_threadsWaiting--;
						}
						if (m_shutdown) {
							return;
						}
					}
					job = m_queue.Dequeue();
				}
				job.Run();
			}
		}
		
		public void Dispose()
		{
			m_shutdown = true;
			lock (m_queue) {
				Monitor.PulseAll(m_queue);
			}
			if (m_threads != null) {
				for (int i = 0; i < m_threads.Length; i++) {
					m_threads[i].Join();
				}
			}
		}
	}
}
