// Stand-in for Unity's MovieTexture (no video decoder): the size and length come from the Ogg
// Theora/Vorbis headers; Play runs it on the real-time clock until its length has passed.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class MovieTexture : Texture
	{
		bool playing;
		float startedAt;

		public bool loop;
		public float duration { get; private set; }
		public AudioClip audioClip { get; private set; }
		/// <summary>
		/// Always true, as the file is read whole beforehand; Unity reports false while a streamed
		/// movie is still loading.
		/// </summary>
		public bool isReadyToPlay => true;

		public bool isPlaying
		{
			get
			{
				if (playing && !loop && Time.realtimeSinceStartup - startedAt >= duration) playing = false;
				return playing;
			}
		}

		public void Play()
		{
			if (!playing) startedAt = Time.realtimeSinceStartup;
			playing = true;
		}

		public void Stop() { playing = false; }

		internal static MovieTexture FromOgg(byte[] data)
		{
			var rates = new Dictionary<int, double>();   // stream serial -> granule units per second
			var shifts = new Dictionary<int, int>();      // theora streams: keyframe granule shift
			var last = new Dictionary<int, long>();
			int width = 0, height = 0, pos = 0;
			while (pos + 27 <= data.Length && data[pos] == 'O' && data[pos + 1] == 'g' && data[pos + 2] == 'g' && data[pos + 3] == 'S')
			{
				long granule = BitConverter.ToInt64(data, pos + 6);
				int serial = BitConverter.ToInt32(data, pos + 14);
				int segments = data[pos + 26], body = pos + 27 + segments, size = 0;
				if (body > data.Length) break;
				for (int i = 0; i < segments; i++) size += data[pos + 27 + i];
				if (body + size > data.Length) break;
				if ((data[pos + 5] & 2) != 0 && size >= 42 && Tag(data, body, 0x80, "theora"))
				{
					width = data[body + 14] << 16 | data[body + 15] << 8 | data[body + 16];
					height = data[body + 17] << 16 | data[body + 18] << 8 | data[body + 19];
					uint frn = BigEndian(data, body + 22), frd = BigEndian(data, body + 26);
					rates[serial] = frd == 0 ? 0 : (double)frn / frd;
					shifts[serial] = (data[body + 40] & 3) << 3 | data[body + 41] >> 5;
				}
				else if ((data[pos + 5] & 2) != 0 && size >= 16 && Tag(data, body, 0x01, "vorbis"))
				{
					rates[serial] = BitConverter.ToUInt32(data, body + 12);
				}
				if (granule >= 0) last[serial] = granule;
				pos = body + size;
			}
			if (shifts.Count == 0)
			{
				return null;
			}
			double length = 0, audioLength = -1;
			foreach (KeyValuePair<int, long> kv in last)
			{
				if (!rates.TryGetValue(kv.Key, out double rate) || rate <= 0) continue;
				long units = kv.Value;
				if (shifts.TryGetValue(kv.Key, out int shift))
				{
					units = (units >> shift) + (units & ((1L << shift) - 1));
				}
				else
				{
					audioLength = Math.Max(audioLength, units / rate);
				}
				length = Math.Max(length, units / rate);
			}
			MovieTexture movie = new MovieTexture { duration = (float)length };
			movie.m_Width = width;
			movie.m_Height = height;
			// Only the audio's length is used, in a fixed 44100 Hz stereo format, and nothing of
			// the file's sound is decoded into it; Unity's clip plays the movie's sound.
			movie.audioClip = audioLength < 0 ? null : AudioClip.Create("movie", (int)(audioLength * 44100), 2, 44100, true);
			return movie;
		}

		static bool Tag(byte[] d, int at, byte type, string name)
		{
			if (d[at] != type) return false;
			for (int i = 0; i < name.Length; i++) if (d[at + 1 + i] != name[i]) return false;
			return true;
		}

		static uint BigEndian(byte[] d, int at) => (uint)(d[at] << 24 | d[at + 1] << 16 | d[at + 2] << 8 | d[at + 3]);
	}
}
