// Stand-in for Unity's VertexHelper: a list of UI vertices and triangles that mesh effects edit.
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public class VertexHelper
	{
		private readonly List<UIVertex> m_Vertices = new List<UIVertex>();
		private readonly List<int> m_Indices = new List<int>();

		public int currentVertCount
		{
			get { return m_Vertices.Count; }
		}

		public void Clear()
		{
			m_Vertices.Clear();
			m_Indices.Clear();
		}

		public void PopulateUIVertex(ref UIVertex vertex, int i)
		{
			vertex = m_Vertices[i];
		}

		/// <summary>Each three vertices of the stream make one triangle.</summary>
		public void AddUIVertexTriangleStream(List<UIVertex> verts)
		{
			foreach (var vert in verts)
			{
				m_Indices.Add(m_Vertices.Count);
				m_Vertices.Add(vert);
			}
		}

		/// <summary>One vertex per triangle corner, in triangle order.</summary>
		public void GetUIVertexStream(List<UIVertex> stream)
		{
			stream.Clear();
			foreach (var index in m_Indices)
				stream.Add(m_Vertices[index]);
		}
	}
}
