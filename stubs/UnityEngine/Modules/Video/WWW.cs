// Stand-in for Unity's WWW (no network): a file:// url is read from disk at once; other urls fail.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		byte[] m_Bytes;
		MovieTexture m_Movie;

		public WWW(string url)
		{
			this.url = url;
			try
			{
				Uri uri = new Uri(url);
				if (!uri.IsFile)
				{
					error = "Cannot connect to destination host";
				}
				else if (!File.Exists(uri.LocalPath))
				{
					error = "Couldn't open file " + uri.LocalPath;
				}
				else
				{
					m_Bytes = File.ReadAllBytes(uri.LocalPath);
				}
			}
			catch (Exception e)
			{
				error = e.Message;
			}
		}

		public string url { get; private set; }
		public string error { get; private set; }
		public bool isDone => true;
		public override bool keepWaiting => !isDone;

		// The file read as an Ogg Theora movie; null when it is missing or not one.
		public MovieTexture movie
		{
			get
			{
				if (m_Movie == null && m_Bytes != null)
				{
					m_Movie = MovieTexture.FromOgg(m_Bytes);
				}
				return m_Movie;
			}
		}

		public void Dispose()
		{
			m_Bytes = null;
		}
	}
}
