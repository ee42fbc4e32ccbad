using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.Engine
{
	[Serializable] public class Inner { public int a; public List<string> names; public Color c; }
	public enum Kind { One, Two }
	public class DataSO : ScriptableObject { public string title; [SerializeField] int count; public Inner inner; public Kind kind; public Vector3[] points; public int Count { get { return count; } } }

	public class Holder : MonoBehaviour
	{
		public GameObject child;
		public Holder self;
		public Transform other;
		[SerializeField] List<int> nums = new List<int>();
		int hidden = 5;
		[NonSerialized] public List<string> log = new List<string>();
		public int Hidden { get { return hidden; } set { hidden = value; } }
		public List<int> Nums { get { return nums; } }
		void Awake() { log.Add("Awake"); }
		void OnEnable() { log.Add("OnEnable"); }
		void OnDisable() { log.Add("OnDisable"); }
		void Tick() { log.Add("Tick@" + Time.frameCount); }
		void Ping(int v) { log.Add("Ping" + v); }
		public IEnumerator Outer() { log.Add("o1"); yield return StartCoroutine(InnerR()); log.Add("o2@" + Time.frameCount); yield return new WaitForEndOfFrame(); log.Add("eof@" + Time.frameCount); }
		IEnumerator InnerR() { yield return null; log.Add("i@" + Time.frameCount); yield return Nested(); }
		IEnumerator Nested() { yield return null; log.Add("n@" + Time.frameCount); }
	}

	public class ScratchTmp
	{
		public ScratchTmp() { PlayerLoop.Reset(); }

		[Fact]
		public void CloneRemapsAndMessages()
		{
			var root = new GameObject("root");
			var h = root.AddComponent<Holder>();
			var c = new GameObject("kid"); c.transform.SetParent(root.transform); c.transform.localPosition = new Vector3(1, 2, 3);
			h.child = c; h.self = h; h.other = Camera.main == null ? null : null; h.Nums.Add(7); h.Hidden = 9;
			root.transform.position = new Vector3(10, 0, 0);
			var clone = UnityEngine.Object.Instantiate(root, new Vector3(0, 5, 0), Quaternion.identity);
			var ch = clone.GetComponent<Holder>();
			Assert.Equal("root(Clone)", clone.name);
			Assert.NotSame(h, ch);
			Assert.Same(ch, ch.self);
			Assert.Same(clone.transform.GetChild(0).gameObject, ch.child);
			Assert.Equal(new List<int> { 7 }, ch.Nums);
			Assert.NotSame(h.Nums, ch.Nums);
			Assert.Equal(5, ch.Hidden);
			Assert.Equal(new[] { "Awake", "OnEnable" }, ch.log);
			Assert.Equal(new Vector3(1, 7, 3), ch.child.transform.position);
			clone.SetActive(false);
			Assert.Equal("OnDisable", ch.log[2]);
			clone.SetActive(true);
			Assert.Equal("OnEnable", ch.log[3]);
			ch.SendMessage("Ping", 4);
			ch.Invoke("Tick", 0.05f);
			ch.StartCoroutine(ch.Outer());
			PlayerLoop.RunFrames(6);
			Console.WriteLine(string.Join(",", ch.log));
			Assert.Contains("Ping4", ch.log);
			Assert.Contains("Tick@3", ch.log);
		}

		[Fact]
		public void ScriptableFromJson()
		{
			string dir = Path.Combine(Path.GetTempPath(), "sotest", "Resources");
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "MyData.json"), "{\"title\":\"T\",\"count\":3,\"inner\":{\"a\":2,\"names\":[\"x\",\"y\"],\"c\":{\"r\":1,\"g\":0.5,\"b\":0,\"a\":1}},\"kind\":\"Two\",\"points\":[{\"x\":1,\"y\":2,\"z\":3}]}");
			Application.dataPath = Path.GetDirectoryName(dir);
			var so = Resources.Load<DataSO>("mydata");
			Assert.Equal("T", so.title);
			Assert.Equal(3, so.Count);
			Assert.Equal(2, so.inner.a);
			Assert.Equal("y", so.inner.names[1]);
			Assert.Equal(0.5f, so.inner.c.g);
			Assert.Equal(Kind.Two, so.kind);
			Assert.Equal(3f, so.points[0].z);
			Assert.Same(so, Resources.Load("MyData", typeof(DataSO)));
			var req = Resources.LoadAsync<GameObject>("Nothing");
			Assert.False(req.isDone);
			PlayerLoop.Step();
			Assert.True(req.isDone);
			Assert.Null(req.asset);
		}
	}
}
