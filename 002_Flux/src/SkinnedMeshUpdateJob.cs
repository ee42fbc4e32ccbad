/*
 * Threaded job that computes world-space vertices for one Spine skinned mesh attachment in a slot,
 * writing them into a reusable buffer and timing the work. Init loads the attachment, slot, start
 * vertex index and z position and re-arms the job. RunImpl clears CanRun, so the pool's batch
 * queue calls skip the job until the next Init, and it stores any exception message instead of
 * throwing.
 */
using UnityEngine;
using PelsaVo;
using System.Diagnostics;

public class SkinnedMeshUpdateJob : ThreadedJob
{
	private bool isReady;
	
	private Spine.SkinnedMeshAttachment attachment;
	private Spine.Slot slot;
	
	private float[] tempVertices;
	private int startVertexIndex;
	private float zPos;
	
	private string errorMessage = string.Empty;
	
	private float lastUpdateTime;
	private Stopwatch stopwatch;
	
	public SkinnedMeshUpdateJob()
	{
	}
	
	public void Init(Spine.SkinnedMeshAttachment a, Spine.Slot s, int index, float z)
	{
		attachment = a;
		slot = s;
		startVertexIndex = index;
		zPos = z;
		isReady = true;
		_canRun = true;
		_hasError = false;
	}
	
	public void Clear()
	{
		slot = null;
		attachment = null;
		isReady = false;
	}
	
	public Spine.SkinnedMeshAttachment Attachment {
		get {
			return attachment;
		}
	}
	
	
	public Spine.Slot Slot {
		get {
			return slot;
		}
	}
	
	
	public float[] WorldVertices {
		get {
			return tempVertices;
		}
	}
	
	public int StartVertexIndex {
		get {
			return startVertexIndex;
		}
	}
	
	public float ZPos {
		get {
			return zPos;
		}
	}
	
	public bool IsReady {
		get {
			return isReady;
		}
	}
	
	public override string GetErrorMessage()
	{
		return errorMessage;
	}
	
	public float UpdateTime {
		get {
			return lastUpdateTime;
		}
	}
	
	protected override void RunImpl()
	{
		_canRun = false;
		try {
			if (attachment != null && slot != null) {
				var count = attachment.uvs.Length;
				// The buffer only grows. It is reallocated when the uvs count exceeds its length
				// and is otherwise reused, even if it is longer than needed.
				if (tempVertices == null || tempVertices.Length < count) {
					tempVertices = new float[count];
				}
				
				if (stopwatch == null) {
					stopwatch = Stopwatch.StartNew();
				}
				else {
					stopwatch.Reset();
				}
				stopwatch.Start();
				attachment.ComputeWorldVertices(slot, tempVertices);
				stopwatch.Stop();
				
				// ElapsedMilliseconds is a whole number, so runs shorter than one millisecond
				// report 0.
				lastUpdateTime = stopwatch.ElapsedMilliseconds;
			}
		}
		catch (System.Exception ex) {
			_hasError = true;
			errorMessage = ex.Message;
		}
	}
}
