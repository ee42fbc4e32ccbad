/*
 * Runs callbacks on a small pool of long-lived background threads instead of creating a thread per
 * task. Each PooledThread spins in RunThread until TriggerThreadCallback stores a callback and
 * raises isProcessing. The worker then runs the callback and lowers the flag, so isProcessing is
 * the handoff shared between the caller and the worker. PooledThreadManager is a lazily created
 * singleton. Init must run before TriggerThread can find any thread. It routes work to idle
 * threads, preferring the thread that last handled the same object and refusing work for an object
 * that is still being processed.
 */
using UnityEngine;
using System.Threading;
using System.Collections.Generic;

public class PooledThread
{
    /// <summary>
    /// The work unit run on the worker thread; it takes no arguments, so any data must be captured
    /// by the delegate.
    /// </summary>
    public delegate void ProcessDelegate();
    private ProcessDelegate threadCallback;
    /// <summary>
    /// When set, an idle worker sleeps 10 ms per poll instead of yielding with Sleep(0), trading
    /// response time for less CPU spin.
    /// </summary>
    public volatile bool isSlowed;

    private Thread thread = null;
    private volatile bool isProcessing = false;
    private volatile bool isFinished = false;
    private volatile bool stopRunning = false;

    /// <summary>
    /// Kept after the callback finishes, so it records the last object handled; PooledThreadManager
    /// uses it to route the same object back to this thread.
    /// </summary>
    private object lastProcessedObject = null;
    private int lastFrameProcessed = -1;

    /// <summary>
    /// Does nothing if a live thread exists, unless forceRestart is set, in which case a new thread
    /// is made even while the old one is alive. Flags are reset before the thread starts so the new
    /// loop does not exit at once or run a stale callback.
    /// </summary>
    public void Start(bool forceRestart = false)
    {
        if(!forceRestart && thread != null && thread.IsAlive)
            return;

        isFinished = false;
        stopRunning = false;
        isProcessing = false;
        thread = new Thread(RunThread);
        thread.IsBackground = true;
        thread.Priority = System.Threading.ThreadPriority.Highest;
        thread.Start();
    }

    /// <summary>
    /// Only requests an exit; the worker leaves its loop after any callback in progress returns,
    /// then sets isFinished.
    /// </summary>
    public void Stop()
    {
        if(thread != null)
        {
            stopRunning = true;
        }
    }

    /// <summary>
    /// Ends the thread with Thread.Abort and resets state immediately instead of waiting for
    /// RunThread's own cleanup.
    /// </summary>
    public void Abort()
    {
        if(thread != null)
        {
            thread.Abort();
            thread = null;
            threadCallback = null;
            lastProcessedObject = null;
            lastFrameProcessed = -1;
            isFinished = true;
        }
    }

    /// <summary>
    /// Blocks for at most timeout milliseconds; returns at once when no thread was started.
    /// </summary>
    public void Join(int timeout)
    {
        if(thread != null)
            thread.Join(timeout);
    }

    /// <summary>
    /// Ignored unless the thread is alive and idle, so a busy thread keeps its current job. The
    /// callback is stored before isProcessing is raised, because the worker runs threadCallback as
    /// soon as it sees the flag.
    /// </summary>
    public void TriggerThreadCallback(ProcessDelegate callback, object processedObject = null)
    {
        if(thread != null && thread.IsAlive && !isProcessing)
        {
            threadCallback = callback;
            isProcessing = true;
            // Time.frameCount is read on the calling thread; Unity only allows this from the main
            // thread.
            lastFrameProcessed = Time.frameCount;
            lastProcessedObject = processedObject;
        }
    }

    public bool IsRunning
    {
        get
        {
            return thread == null ? false : thread.IsAlive;
        }
    }

    public bool IsProcessing
    {
        get
        {
            return thread == null ? false : isProcessing;
        }
    }

    public bool IsFinished
    {
        get
        {
            return isFinished;
        }
    }

    public int LastFrameProcessed
    {
        get
        {
            return lastFrameProcessed;
        }
    }

    public object LastProcessedObject
    {
        get
        {
            return lastProcessedObject;
        }
    }

    /// <summary>
    /// The outer loop runs one callback per pass. The inner loop polls for work or a stop request.
    /// On exit the state is cleared and isFinished is raised last, so IsFinished turns true only
    /// after cleanup.
    /// </summary>
    private void RunThread()
    {
        while(!stopRunning)
        {
            while(!isProcessing && !stopRunning)
            {
                Thread.Sleep(isSlowed ? 10 : 0);
            }

            if(isProcessing && threadCallback != null)
            {
                threadCallback();
            }
            // Lowered even when no callback was stored, which marks the thread idle again for
            // TriggerThreadCallback.
            isProcessing = false;
        }
        threadCallback = null;
        lastProcessedObject = null;
        lastFrameProcessed = -1;
        isFinished = true;
    }
}

public class PooledThreadManager
{
    #region Accessors

    // Do this as a getter/setter instead of a direct instantiation in order to avoid calling it during static initialization of any other object
    private static PooledThreadManager inst = null;
    public static PooledThreadManager Instance
    {
        get
        {
            if(inst == null) {
                inst = new PooledThreadManager();
            }
            return inst;
        }
    }

    #endregion

    #region Initialization

    private bool isInit = false;
    /// <summary>
    /// Threads are added only by Init and removed only by Clear or OnPlayStateChanged.
    /// </summary>
    private List<PooledThread> pool = new List<PooledThread>();

    /// <summary>
    /// Guarded by isInit, so repeated calls do not grow the pool; the default gives four threads.
    /// </summary>
    public void Init(int threadCount = 4)
    {
        if(isInit)
            return;

        for(int i = 0; i < threadCount; ++i)
        {
            PooledThread thread = new PooledThread();
            pool.Add(thread);
            thread.Start();
        }

        isInit = true;
    }

    public void Stop()
    {
        if(isInit)
        {
            for(int i = 0; i < pool.Count; ++i)
            {
                pool[i].Stop();
            }
        }
    }

    /// <summary>
    /// Only forgets the threads and allows Init to build a new pool; no thread is stopped here.
    /// </summary>
    public void Clear()
    {
        if(isInit)
        {
            pool.Clear();
            isInit = false;
        }
    }

    public int TotalThreadCount {
        get {
            return pool.Count;
        }
    }

    /// <summary>
    /// Counts threads that are alive and not processing, which are the ones TriggerThread can use.
    /// </summary>
    public int WaitingThreadCount {
        get {
            int result = 0;
            for(int i = 0; i < pool.Count; ++i) {
                if(pool[i].IsRunning && !pool[i].IsProcessing)
                    result++;
            }
            return result;
        }
    }

    #endregion

    #region Thread Handling

    /// <summary>
    /// For a non-null object there are up to three passes. If any live thread is processing that
    /// same object, null is returned. Otherwise an idle thread whose last object is null or this
    /// object is used. The final pass takes any idle thread. Example: thread 0 last handled A and
    /// is idle, thread 1 is busy with B; triggering A picks thread 0, while triggering B returns
    /// null. Null is also returned when no thread is idle.
    /// </summary>
    public PooledThread TriggerThread(PooledThread.ProcessDelegate callback, object processedObject = null)
    {
        if(processedObject != null)
        {
            for(int i = 0; i < pool.Count; ++i)
            {
                if(pool[i].IsRunning && pool[i].IsProcessing && pool[i].LastProcessedObject == processedObject)
                    return null;
            }
            for(int i = 0; i < pool.Count; ++i)
            {
                if(pool[i].IsRunning && !pool[i].IsProcessing)
                {
                    if(pool[i].LastProcessedObject == null || pool[i].LastProcessedObject == processedObject)
                    {
                        pool[i].TriggerThreadCallback(callback, processedObject);
                        return pool[i];
                    }
                }
            }
        }

        // Reached directly for a null object, or when no idle thread matched the object's
        // affinity.
        for(int i = 0; i < pool.Count; ++i)
        {
            if(pool[i].IsRunning && !pool[i].IsProcessing)
            {
                pool[i].TriggerThreadCallback(callback, processedObject);
                return pool[i];
            }
        }

        return null;
    }

    /// <summary>
    /// No bounds check; an index outside the pool throws from List.
    /// </summary>
    public PooledThread GetThread(int index)
    {
        return pool[index];
    }

    public bool IsRunning
    {
        get
        {
            for(int i = 0; i < pool.Count; ++i)
            {
                if(pool[i].IsRunning)
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// True only when every thread has finished; an empty pool also yields true.
    /// </summary>
    public bool IsFinished
    {
        get
        {
            for(int i = 0; i < pool.Count; ++i)
            {
                if(!pool[i].IsFinished)
                    return false;
            }
            return true;
        }
    }

    public void EnableSlowMode()
    {
        for(int i = 0; i < pool.Count; ++i)
        {
            pool[i].isSlowed = true;
        }
    }

    public void DisableSlowMode()
    {
        for(int i = 0; i < pool.Count; ++i)
        {
            pool[i].isSlowed = false;
        }
    }

    /// <summary>
    /// Aborting rather than stopping ends threads at once. Clearing inst makes the next Instance
    /// access build a fresh manager, which needs Init again.
    /// </summary>
    public void OnPlayStateChanged()
    {
        if(!Application.isPlaying)
        {
            // The editor has stopped playing the game...forcing the user to stop all threads
            for(int i = 0; i < pool.Count; ++i)
            {
                pool[i].Abort();
            }
            pool.Clear();
            isInit = false;
            inst = null;
        }
    }

    #endregion
}
