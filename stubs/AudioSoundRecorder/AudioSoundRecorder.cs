// Stand-in for the recorder component (outside code that can't be had here), with only the members
// that Form1 and FormACMCodecs call. The sound card is a folder named by the environment variable
// RECORDER_DEVICES: each subfolder is an input device, each .wav file in it an input channel whose
// samples (16-bit PCM, 44100 Hz, stereo) are what that input hears, looped. Events are raised on the
// UI thread: capture runs on a WinForms timer.
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace AudioSoundRecorder
{
	public enum enumEncodingFormats { AE_WAV, AE_MP3, AE_WMA, AE_OGG, AE_AAC, AE_ACM }
	public enum enumRecordingModes { REC_MODE_FISRT_TIME, REC_MODE_RESUME }
	public enum enumErrorCodes { MMSYSERR_NOERROR = 0, MMSYSERR_ERROR = 1, MMSYSERR_BADDEVICEID = 2 }
	public enum enumSoundEditCommands { WAV_EDIT_CMD_REDUCE }
	public enum enumAnalyzerResolutions { WAV_ANALYZER_RESOLUTION_LOW_20MS, WAV_ANALYZER_RESOLUTION_MED_20MS, WAV_ANALYZER_RESOLUTION_HI_20MS, WAV_ANALYZER_RESOLUTION_REALTIME_20MS }
	public enum enumWaveformTypes { WAV_ANALYZER_FULL_WAVE_VIEW }
	public enum enumAcmEncodeModes { ACM_ENC_MODE_CBR }
	public enum enumAacEncodeModes { AAC_ENC_MODE_CBR_PROFILE_LC }
	public enum enumMp3EncodeModes { MP3_ENC_MODE_VBR }
	public enum enumMp3EncodePresets { MP3_PRESET_INSANE }
	public enum enumOggEncodeModes { OGG_ENC_MODE_VBR }
	public enum enumWmaEncodeModes { WMA_ENC_MODE_VBR }

	public struct WANALYZER_GENERAL_SETTINGS
	{
		public enumAnalyzerResolutions nResolution;
	}

	public class RecordingSizeEventArgs : EventArgs { public int nDataSize; }
	public class RecordingStoppedEventArgs : EventArgs { }
	public class RecordingFinalizationDoneEventArgs : EventArgs { public enumErrorCodes nResult; }
	public class SoundEditStartedEventArgs : EventArgs { public enumSoundEditCommands nCommand; }
	public class SoundEditDoneEventArgs : EventArgs { public enumSoundEditCommands nCommand; public bool bResult; }
	public class WaveAnalysisPercEventArgs : EventArgs { public int nPercentage; }
	public class WaveAnalysisDoneEventArgs : EventArgs { public int nTotalPeaksDetected; public float fPeakDurationInMs; }

	public class AudioSoundRecorder : UserControl
	{
		public delegate void EventHandler(object sender, EventArgs e);
		public delegate void RecordingSizeEventHandler(object sender, RecordingSizeEventArgs e);
		public delegate void RecordingStoppedEventHandler(object sender, RecordingStoppedEventArgs e);
		public delegate void RecordingFinalizationDoneEventHandler(object sender, RecordingFinalizationDoneEventArgs e);
		public delegate void SoundEditStartedEventHandler(object sender, SoundEditStartedEventArgs e);
		public delegate void SoundEditDoneEventHandler(object sender, SoundEditDoneEventArgs e);
		public delegate void WaveAnalysisPercEventHandler(object sender, WaveAnalysisPercEventArgs e);
		public delegate void WaveAnalysisDoneEventHandler(object sender, WaveAnalysisDoneEventArgs e);

		public event EventHandler RecordingStarted;
		public event EventHandler RecordingPaused;
		public event EventHandler RecordingResumed;
		public event RecordingStoppedEventHandler RecordingStopped;
		public event EventHandler RecordingFinalizationStarted;
		public event RecordingFinalizationDoneEventHandler RecordingFinalizationDone;
		public event RecordingSizeEventHandler RecordingSize;
		public event SoundEditStartedEventHandler SoundEditStarted;
		public event SoundEditDoneEventHandler SoundEditDone;
		public event EventHandler WaveAnalysisStart;
		public event WaveAnalysisPercEventHandler WaveAnalysisPerc;
		public event WaveAnalysisDoneEventHandler WaveAnalysisDone;

		// Encoder settings set by the designer, kept as they are given
		public string EncodeAacCustomString { get; set; }
		public enumAacEncodeModes EncodeAacMode { get; set; }
		public int EncodeAacQuality { get; set; }
		public bool EncodeAacWrapInMP4 { get; set; }
		public enumEncodingFormats EncodeFormatForCdRipping { get; set; }
		public enumEncodingFormats EncodeFormatForExporting { get; set; }
		public int EncodeMp3ABR { get; set; }
		public int EncodeMp3CBR { get; set; }
		public string EncodeMp3CustomString { get; set; }
		public bool EncodeMp3Downmix { get; set; }
		public enumMp3EncodeModes EncodeMp3Mode { get; set; }
		public enumMp3EncodePresets EncodeMp3Presets { get; set; }
		public int EncodeOggBitrate { get; set; }
		public string EncodeOggCustomString { get; set; }
		public bool EncodeOggDownmix { get; set; }
		public enumOggEncodeModes EncodeOggMode { get; set; }
		public int EncodeOggQuality { get; set; }
		public int EncodeOggResampleFreq { get; set; }
		public int EncodeWmaCBR { get; set; }
		public enumWmaEncodeModes EncodeWmaMode { get; set; }
		public int EncodeWmaVBRQuality { get; set; }
		public short SilenceThreshold { get; set; }

		public EncodeFormatsManager EncodeFormats { get; private set; }
		public RecordedSoundManager RecordedSound { get; private set; }
		public WaveformAnalyzer DisplayWaveformAnalyzer { get; private set; }

		// The same storage as EncodeFormats.ForRecording
		public enumEncodingFormats EncodeFormatForRecording
		{
			get { return EncodeFormats.ForRecording; }
			set { EncodeFormats.ForRecording = value; }
		}

		private short[] m_nDefaultChannels = new short[0];
		private enumRecordingModes m_nRecordingMode;
		private short m_nSessionDevice;
		private short m_nSessionChannel;
		private string m_strSessionPathname = "";
		private short[] m_nChannelSamples;
		private long m_nSessionFrames;
		private Stopwatch m_watchCapture = new Stopwatch();
		private Timer m_timerCapture = new Timer();

		public AudioSoundRecorder()
		{
			EncodeFormats = new EncodeFormatsManager(this);
			RecordedSound = new RecordedSoundManager(this);
			DisplayWaveformAnalyzer = new WaveformAnalyzer(this);
			m_timerCapture.Interval = 50;
			m_timerCapture.Tick += delegate { CaptureSamples(); };
		}

		#region sound card folder

		internal static string GetDevicesFolder()
		{
			return Environment.GetEnvironmentVariable("RECORDER_DEVICES");
		}

		private static string[] GetSorted(string[] strPaths)
		{
			Array.Sort(strPaths, StringComparer.Ordinal);
			return strPaths;
		}

		private static string[] GetDevices()
		{
			string strFolder = GetDevicesFolder();
			if (string.IsNullOrEmpty(strFolder) || !Directory.Exists(strFolder))
			{
				return new string[0];
			}
			return GetSorted(Directory.GetDirectories(strFolder));
		}

		private static string[] GetChannels(short nDevice)
		{
			return GetSorted(Directory.GetFiles(GetDevices()[nDevice], "*.wav"));
		}

		public short GetInputDevicesCount()
		{
			return (short)GetDevices().Length;
		}

		public string GetInputDeviceDesc(short nDevice)
		{
			return Path.GetFileName(GetDevices()[nDevice]);
		}

		public short GetInputDeviceChannelsCount(short nDevice)
		{
			return (short)GetChannels(nDevice).Length;
		}

		public string GetInputDeviceChannelDesc(short nDevice, short nChannel)
		{
			return Path.GetFileNameWithoutExtension(GetChannels(nDevice)[nChannel]);
		}

		public short GetInputDeviceChannelDefault(short nDevice)
		{
			return m_nDefaultChannels[nDevice];
		}

		public void SetInputDeviceChannelDefault(short nDevice, short nChannel)
		{
			m_nDefaultChannels[nDevice] = nChannel;
		}

		public enumErrorCodes VerifyDirectSoundInputDevice(short nDevice)
		{
			if (nDevice < 0 || nDevice >= GetInputDevicesCount())
			{
				return enumErrorCodes.MMSYSERR_BADDEVICEID;
			}
			foreach (string strChannel in GetChannels(nDevice))
			{
				if (WavFile.Read(strChannel) != null)
				{
					return enumErrorCodes.MMSYSERR_NOERROR;
				}
			}
			return enumErrorCodes.MMSYSERR_ERROR;
		}

		public short GetSupportedRecordFormatsCount(short nDevice)
		{
			return (short)(VerifyDirectSoundInputDevice(nDevice) == enumErrorCodes.MMSYSERR_NOERROR ? 1 : 0);
		}

		public void InitRecordingSystem()
		{
			// Every device starts on its first channel
			m_nDefaultChannels = new short[GetInputDevicesCount()];
		}

		#endregion

		#region recording

		public void SetRecordingMode(enumRecordingModes nMode)
		{
			m_nRecordingMode = nMode;
		}

		public enumErrorCodes StartFromDirectSoundDevice(short nDevice, short nChannel, string strPathname)
		{
			short[] nSamples = WavFile.Read(GetChannels(nDevice)[nChannel]);
			if (nSamples == null)
			{
				return enumErrorCodes.MMSYSERR_BADDEVICEID;
			}
			if (m_nRecordingMode == enumRecordingModes.REC_MODE_FISRT_TIME)
			{
				RecordedSound.FreeMemory();
			}
			m_nSessionDevice = nDevice;
			m_nSessionChannel = nChannel;
			m_strSessionPathname = strPathname;
			m_nChannelSamples = nSamples;
			m_nSessionFrames = 0;
			m_watchCapture.Reset();
			m_watchCapture.Start();
			m_timerCapture.Start();
			RecordingStarted?.Invoke(this, EventArgs.Empty);
			return enumErrorCodes.MMSYSERR_NOERROR;
		}

		// Resume mode: a new session on the device and channel of the previous one
		public enumErrorCodes StartFromInputDevice(string strPathname)
		{
			return StartFromDirectSoundDevice(m_nSessionDevice, m_nSessionChannel, strPathname);
		}

		// Takes the channel's samples that the time elapsed since the start calls for
		private void CaptureSamples()
		{
			long nFrames = (long)(m_watchCapture.Elapsed.TotalSeconds * WavFile.FREQUENCY);
			int nChannelFrames = m_nChannelSamples.Length / 2;
			for (; m_nSessionFrames < nFrames; m_nSessionFrames++)
			{
				int nPos = (int)(m_nSessionFrames % nChannelFrames) * 2;
				RecordedSound.m_nSamples.Add(m_nChannelSamples[nPos]);
				RecordedSound.m_nSamples.Add(m_nChannelSamples[nPos + 1]);
			}
			RecordingSize?.Invoke(this, new RecordingSizeEventArgs { nDataSize = RecordedSound.m_nSamples.Count * 2 });
		}

		public void Pause()
		{
			CaptureSamples();
			m_watchCapture.Stop();
			m_timerCapture.Stop();
			RecordingPaused?.Invoke(this, EventArgs.Empty);
		}

		public void Resume()
		{
			m_watchCapture.Start();
			m_timerCapture.Start();
			RecordingResumed?.Invoke(this, EventArgs.Empty);
		}

		public void Stop()
		{
			CaptureSamples();
			m_watchCapture.Stop();
			m_timerCapture.Stop();
			RecordingStopped?.Invoke(this, new RecordingStoppedEventArgs());
			RecordingFinalizationStarted?.Invoke(this, EventArgs.Empty);
			enumErrorCodes nResult = WriteOutput();
			RecordingFinalizationDone?.Invoke(this, new RecordingFinalizationDoneEventArgs { nResult = nResult });
		}

		// Writes the whole recorded sound to the session's file, if it has one, in EncodeFormats.ForRecording
		internal enumErrorCodes WriteOutput()
		{
			if (m_strSessionPathname.Length == 0)
			{
				return enumErrorCodes.MMSYSERR_NOERROR;
			}
			try
			{
				EncodeFormats.Write(RecordedSound.m_nSamples.ToArray(), m_strSessionPathname);
				return enumErrorCodes.MMSYSERR_NOERROR;
			}
			catch (Exception)
			{
				return enumErrorCodes.MMSYSERR_ERROR;
			}
		}

		#endregion

		public string GetFormattedTime(int nMs, bool bShowHours, bool bShowMs)
		{
			TimeSpan time = TimeSpan.FromMilliseconds(nMs);
			string strTime;
			if (bShowHours)
			{
				strTime = string.Format("{0:00}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds);
			}
			else
			{
				strTime = string.Format("{0:00}:{1:00}", (int)time.TotalMinutes, time.Seconds);
			}
			if (bShowMs)
			{
				strTime += "." + time.Milliseconds.ToString("000");
			}
			return strTime;
		}

		// The recorded sound and the analyzer raise the control's events through these
		internal void OnSoundEditStarted(SoundEditStartedEventArgs e) { SoundEditStarted?.Invoke(this, e); }
		internal void OnSoundEditDone(SoundEditDoneEventArgs e) { SoundEditDone?.Invoke(this, e); }
		internal void OnWaveAnalysisStart() { WaveAnalysisStart?.Invoke(this, EventArgs.Empty); }
		internal void OnWaveAnalysisPerc(WaveAnalysisPercEventArgs e) { WaveAnalysisPerc?.Invoke(this, e); }
		internal void OnWaveAnalysisDone(WaveAnalysisDoneEventArgs e) { WaveAnalysisDone?.Invoke(this, e); }
	}
}
