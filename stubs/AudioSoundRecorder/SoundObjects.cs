// Stand-in for the recorder component's sound objects (outside code that can't be had here): the
// recorded sound with its edits and playback, the waveform analyzer and the encoders. The speaker is
// the file playback.wav in the RECORDER_DEVICES folder; encoded formats are written by ffmpeg.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace AudioSoundRecorder
{
	// 16-bit PCM, 44100 Hz, stereo: the one format the sound card folder holds and the recorder records
	internal static class WavFile
	{
		public const int FREQUENCY = 44100;

		// The interleaved samples of a file in that format, else null
		public static short[] Read(string strPathname)
		{
			try
			{
				using (BinaryReader reader = new BinaryReader(File.OpenRead(strPathname)))
				{
					if (new string(reader.ReadChars(4)) != "RIFF")
					{
						return null;
					}
					reader.ReadInt32();
					if (new string(reader.ReadChars(4)) != "WAVE")
					{
						return null;
					}
					bool bFormatOk = false;
					while (true)
					{
						string strChunk = new string(reader.ReadChars(4));
						int nChunkSize = reader.ReadInt32();
						if (strChunk == "fmt ")
						{
							byte[] fmt = reader.ReadBytes(nChunkSize);
							bFormatOk = BitConverter.ToInt16(fmt, 0) == 1 && BitConverter.ToInt16(fmt, 2) == 2 &&
								BitConverter.ToInt32(fmt, 4) == FREQUENCY && BitConverter.ToInt16(fmt, 14) == 16;
						}
						else if (strChunk == "data")
						{
							byte[] data = reader.ReadBytes(nChunkSize);
							if (!bFormatOk || data.Length < 4)
							{
								return null;
							}
							short[] nSamples = new short[data.Length / 4 * 2];
							Buffer.BlockCopy(data, 0, nSamples, 0, nSamples.Length * 2);
							return nSamples;
						}
						else
						{
							reader.ReadBytes(nChunkSize + (nChunkSize & 1));
						}
					}
				}
			}
			catch (Exception)
			{
				return null;
			}
		}

		public static void WriteHeader(Stream stream, int nDataBytes)
		{
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write("RIFF".ToCharArray());
			writer.Write(36 + nDataBytes);
			writer.Write("WAVEfmt ".ToCharArray());
			writer.Write(16);
			writer.Write((short)1);
			writer.Write((short)2);
			writer.Write(FREQUENCY);
			writer.Write(FREQUENCY * 4);
			writer.Write((short)4);
			writer.Write((short)16);
			writer.Write("data".ToCharArray());
			writer.Write(nDataBytes);
			writer.Flush();
		}

		public static byte[] GetBytes(short[] nSamples, int nFirst, int nCount)
		{
			byte[] data = new byte[nCount * 2];
			Buffer.BlockCopy(nSamples, nFirst * 2, data, 0, data.Length);
			return data;
		}
	}

	public class RecordedSoundManager
	{
		// Interleaved left and right samples
		internal List<short> m_nSamples = new List<short>();
		private AudioSoundRecorder m_recorder;
		private FileStream m_streamSpeaker;
		private short[] m_nPlaySamples;
		private int m_nPlayedSamples;
		private Stopwatch m_watchPlay = new Stopwatch();
		private Timer m_timerPlay = new Timer();

		internal RecordedSoundManager(AudioSoundRecorder recorder)
		{
			m_recorder = recorder;
			m_timerPlay.Interval = 50;
			m_timerPlay.Tick += delegate { Feed(false); };
		}

		internal static int MsToSamples(int nMs)
		{
			return (int)((long)nMs * WavFile.FREQUENCY / 1000) * 2;
		}

		public int GetDuration()
		{
			return (int)((long)m_nSamples.Count / 2 * 1000 / WavFile.FREQUENCY);
		}

		public string GetFormattedDuration(bool bShowHours, bool bShowMs)
		{
			return m_recorder.GetFormattedTime(GetDuration(), bShowHours, bShowMs);
		}

		public void FreeMemory()
		{
			m_nSamples.Clear();
		}

		// Keeps only the given range; a session recorded to a file has the file written again
		public void RequestReduceToRange(int nStartMs, int nEndMs)
		{
			m_recorder.OnSoundEditStarted(new SoundEditStartedEventArgs { nCommand = enumSoundEditCommands.WAV_EDIT_CMD_REDUCE });
			int nEnd = Math.Min(MsToSamples(nEndMs), m_nSamples.Count);
			int nStart = Math.Min(MsToSamples(nStartMs), nEnd);
			m_nSamples.RemoveRange(nEnd, m_nSamples.Count - nEnd);
			m_nSamples.RemoveRange(0, nStart);
			bool bResult = m_recorder.WriteOutput() == enumErrorCodes.MMSYSERR_NOERROR;
			m_recorder.OnSoundEditDone(new SoundEditDoneEventArgs { nCommand = enumSoundEditCommands.WAV_EDIT_CMD_REDUCE, bResult = bResult });
		}

		// Plays the sound in real time to the speaker file
		public void Play()
		{
			Stop();
			m_nPlaySamples = m_nSamples.ToArray();
			m_nPlayedSamples = 0;
			m_streamSpeaker = new FileStream(Path.Combine(AudioSoundRecorder.GetDevicesFolder(), "playback.wav"), FileMode.Create);
			WavFile.WriteHeader(m_streamSpeaker, 0);
			m_watchPlay.Reset();
			m_watchPlay.Start();
			m_timerPlay.Start();
		}

		// Writes what the time elapsed has played; the end of the sound, or bEnd, closes the speaker
		private void Feed(bool bEnd)
		{
			int nSamples = (int)Math.Min(m_nPlaySamples.Length, (long)(m_watchPlay.Elapsed.TotalSeconds * WavFile.FREQUENCY) * 2);
			byte[] data = WavFile.GetBytes(m_nPlaySamples, m_nPlayedSamples, nSamples - m_nPlayedSamples);
			m_streamSpeaker.Write(data, 0, data.Length);
			m_nPlayedSamples = nSamples;
			if (bEnd || m_nPlayedSamples == m_nPlaySamples.Length)
			{
				m_timerPlay.Stop();
				m_streamSpeaker.Seek(0, SeekOrigin.Begin);
				WavFile.WriteHeader(m_streamSpeaker, m_nPlayedSamples * 2);
				m_streamSpeaker.Close();
				m_streamSpeaker = null;
			}
		}

		public void Stop()
		{
			if (m_streamSpeaker != null)
			{
				Feed(true);
			}
		}
	}

	public class WaveformAnalyzer
	{
		private const int PEAK_MS = 20;
		private AudioSoundRecorder m_recorder;
		private WANALYZER_GENERAL_SETTINGS m_settings;
		private short[] m_nPeaks = new short[0];

		internal WaveformAnalyzer(AudioSoundRecorder recorder)
		{
			m_recorder = recorder;
		}

		public void SettingsGeneralGet(ref WANALYZER_GENERAL_SETTINGS settings)
		{
			settings = m_settings;
		}

		public void SettingsGeneralSet(WANALYZER_GENERAL_SETTINGS settings)
		{
			m_settings = settings;
		}

		// One peak, the loudest sample of either channel, every 20 ms of the recorded sound
		public void AnalyzeFullSound()
		{
			m_recorder.OnWaveAnalysisStart();
			List<short> nSamples = m_recorder.RecordedSound.m_nSamples;
			int nPeakSamples = RecordedSoundManager.MsToSamples(PEAK_MS);
			m_nPeaks = new short[(nSamples.Count + nPeakSamples - 1) / nPeakSamples];
			for (int nPeak = 0; nPeak < m_nPeaks.Length; nPeak++)
			{
				int nEnd = Math.Min(nSamples.Count, (nPeak + 1) * nPeakSamples);
				for (int nSample = nPeak * nPeakSamples; nSample < nEnd; nSample++)
				{
					m_nPeaks[nPeak] = (short)Math.Max(m_nPeaks[nPeak], Math.Min(Math.Abs((int)nSamples[nSample]), short.MaxValue));
				}
				m_recorder.OnWaveAnalysisPerc(new WaveAnalysisPercEventArgs { nPercentage = (nPeak + 1) * 100 / m_nPeaks.Length });
			}
			m_recorder.OnWaveAnalysisDone(new WaveAnalysisDoneEventArgs { nTotalPeaksDetected = m_nPeaks.Length, fPeakDurationInMs = PEAK_MS });
		}

		// Draws the peaks from nStartMs to nEndMs (-1: to the end) across the bitmap; the caller frees the handle
		public IntPtr CreateMemoryBitmapView(int nStartMs, int nEndMs, int nWidth, int nHeight, enumWaveformTypes nType)
		{
			int nFirst = nStartMs / PEAK_MS;
			int nLast = (nEndMs == -1) ? m_nPeaks.Length : Math.Min(m_nPeaks.Length, nEndMs / PEAK_MS);
			using (Bitmap bitmap = new Bitmap(nWidth, nHeight))
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				graphics.Clear(Color.Black);
				for (int x = 0; x < nWidth; x++)
				{
					int nPeak = 0;
					for (int n = nFirst + (nLast - nFirst) * x / nWidth; n < nFirst + (nLast - nFirst) * (x + 1) / nWidth; n++)
					{
						nPeak = Math.Max(nPeak, m_nPeaks[n]);
					}
					int nHalf = nPeak * (nHeight / 2) / short.MaxValue;
					graphics.DrawLine(Pens.Lime, x, nHeight / 2 - nHalf, x, nHeight / 2 + nHalf);
				}
				return bitmap.GetHbitmap();
			}
		}
	}

	public class EncodeFormatsManager
	{
		public enumEncodingFormats ForRecording;
		public AcmCodecs ACM = new AcmCodecs();
		private AudioSoundRecorder m_recorder;

		internal EncodeFormatsManager(AudioSoundRecorder recorder)
		{
			m_recorder = recorder;
		}

		// WAV is written here; the other formats are encoded by ffmpeg from the PCM on its standard input
		internal void Write(short[] nSamples, string strPathname)
		{
			byte[] data = WavFile.GetBytes(nSamples, 0, nSamples.Length);
			string strArguments;
			switch (ForRecording)
			{
				case enumEncodingFormats.AE_WAV:
					using (FileStream stream = new FileStream(strPathname, FileMode.Create))
					{
						WavFile.WriteHeader(stream, data.Length);
						stream.Write(data, 0, data.Length);
					}
					return;
				case enumEncodingFormats.AE_MP3: strArguments = "-c:a libmp3lame -f mp3"; break;
				case enumEncodingFormats.AE_WMA: strArguments = "-c:a wmav2 -f asf"; break;
				case enumEncodingFormats.AE_OGG: strArguments = "-c:a libvorbis -f ogg"; break;
				case enumEncodingFormats.AE_AAC: strArguments = "-c:a aac -f " + (m_recorder.EncodeAacWrapInMP4 ? "mp4" : "adts"); break;
				default: strArguments = ACM.GetArguments(); break;
			}
			ProcessStartInfo info = new ProcessStartInfo("ffmpeg", "-y -loglevel error -f s16le -ar " + WavFile.FREQUENCY + " -ac 2 -i - " + strArguments + " \"" + strPathname + "\"");
			info.UseShellExecute = false;
			info.RedirectStandardInput = true;
			using (Process ffmpeg = Process.Start(info))
			{
				ffmpeg.StandardInput.BaseStream.Write(data, 0, data.Length);
				ffmpeg.StandardInput.Close();
				ffmpeg.WaitForExit();
				if (ffmpeg.ExitCode != 0)
				{
					throw new IOException("ffmpeg failed on " + strPathname);
				}
			}
		}
	}

	// The installed codecs: the operating system's are not on this machine, so these are codecs that
	// ffmpeg writes into a .wav file
	public class AcmCodecs
	{
		public enumAcmEncodeModes EncodeMode;
		public short CodecIndex;
		public short CodecFormatIndex;
		private string[,] m_strCodecs = new string[0, 0];
		private static readonly int[,] m_nFormats = { { 44100, 2 }, { 22050, 1 }, { 8000, 1 } };

		public void InitCodecs()
		{
			m_strCodecs = new string[,] { { "PCM", "pcm_s16le" }, { "IMA ADPCM", "adpcm_ima_wav" }, { "CCITT A-Law", "pcm_alaw" } };
		}

		public short GetCodecsCount()
		{
			return (short)m_strCodecs.GetLength(0);
		}

		public string GetCodecDesc(short nCodec)
		{
			return m_strCodecs[nCodec, 0];
		}

		public short GetCodecFormatsCount(short nCodec)
		{
			return (short)m_nFormats.GetLength(0);
		}

		public string GetCodecFormatDesc(short nCodec, short nFormat)
		{
			return m_nFormats[nFormat, 0] + " Hz, " + (m_nFormats[nFormat, 1] == 2 ? "Stereo" : "Mono");
		}

		internal string GetArguments()
		{
			return "-c:a " + m_strCodecs[CodecIndex, 1] + " -ar " + m_nFormats[CodecFormatIndex, 0] + " -ac " + m_nFormats[CodecFormatIndex, 1] + " -f wav";
		}
	}
}
