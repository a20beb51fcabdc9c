/*
 * Drives Form1 end to end against a sound card made of folders. Each test creates its own
 * temporary folder, points RECORDER_DEVICES at it and writes channel WAV files with MakeChannel.
 * It then opens Form1 and reaches the form's private controls and handlers by reflection. The
 * message loop is pumped so that WinForms timers tick and handlers run. Results are checked in one
 * of two ways: WAV samples are read back and compared with the known channel pattern, or encoded
 * files are inspected with ffprobe. Parallel runs are turned off because every test sets the same
 * environment variable and hooks the application-wide ThreadException event.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RewindRecPos.Tests
{
	// Drives Form1 as the program joins it: its controls and handlers are reached by reflection, and
	// the sound card is a folder that each test makes
	public class Form1Tests : IDisposable
	{
		/// <summary>
		/// 11025 frames at 44100 Hz. The largest frame values, 11024 and -11024, fit in a short.
		/// </summary>
		private const int CHANNEL_FRAMES = 11025;
		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets its own folder.
		/// </summary>
		private string m_strFolder = Path.Combine(Path.GetTempPath(), "rewindrecpos-" + Guid.NewGuid().ToString("N"));
		private Form1 m_form;
		// Under Mono an exception in an event handler is only reported here, and the program goes on
		private Exception m_exception;

		public Form1Tests()
		{
			Environment.SetEnvironmentVariable("RECORDER_DEVICES", m_strFolder);
			Directory.CreateDirectory(m_strFolder);
			Application.ThreadException += OnThreadException;
		}

		private void OnThreadException(object sender, ThreadExceptionEventArgs e)
		{
			m_exception = e.Exception;
		}

		// Closing the window after a recording frees the waveform bitmap, which must not fail either
		public void Dispose()
		{
			if (m_form != null && !m_form.IsDisposed)
			{
				m_form.Close();
			}
			Application.ThreadException -= OnThreadException;
			Directory.Delete(m_strFolder, true);
			// Runs after cleanup, so an exception caught by a handler still fails the test.
			Assert.Null(m_exception);
		}

		// A channel of a quarter of a second whose frames can be told apart: frame n is (n, -n)
		private static short Channel(long nFrame, int nSide)
		{
			// Frames wrap at CHANNEL_FRAMES, so frame 11026 gives (1, -1), the same as frame 1.
			return (short)((nFrame % CHANNEL_FRAMES) * (nSide == 0 ? 1 : -1));
		}

		private void MakeChannel(string strDevice, string strChannel)
		{
			Directory.CreateDirectory(Path.Combine(m_strFolder, strDevice));
			using (BinaryWriter writer = new BinaryWriter(File.Create(Path.Combine(m_strFolder, strDevice, strChannel + ".wav"))))
			{
				writer.Write("RIFF".ToCharArray());
				// The RIFF size is 36 header bytes plus the data. The data is 4 bytes per frame
				// (two 16-bit channels): 11025 * 4 = 44100 bytes.
				writer.Write(36 + CHANNEL_FRAMES * 4);
				writer.Write("WAVEfmt ".ToCharArray());
				writer.Write(16);
				writer.Write((short)1);
				writer.Write((short)2);
				writer.Write(44100);
				writer.Write(44100 * 4);
				writer.Write((short)4);
				writer.Write((short)16);
				writer.Write("data".ToCharArray());
				writer.Write(CHANNEL_FRAMES * 4);
				for (int n = 0; n < CHANNEL_FRAMES; n++)
				{
					writer.Write(Channel(n, 0));
					writer.Write(Channel(n, 1));
				}
			}
		}

		// The samples of a 16-bit stereo WAV file the recorder wrote
		private static short[] ReadWav(string strPathname)
		{
			byte[] file = File.ReadAllBytes(strPathname);
			// Assumes the 44-byte header that WavFile.WriteHeader writes: the data tag at offset
			// 36 and its byte count at offset 40, which is halved to give samples.
			Assert.Equal("data", System.Text.Encoding.ASCII.GetString(file, 36, 4));
			short[] nSamples = new short[BitConverter.ToInt32(file, 40) / 2];
			Buffer.BlockCopy(file, 44, nSamples, 0, nSamples.Length * 2);
			return nSamples;
		}

		// Asserts that samples nFrom to nTo are the channel's, looped, with sample nFrom in channel frame nFirstChannelFrame
		private static void AssertChannel(short[] nSamples, int nFrom, int nTo, long nFirstChannelFrame)
		{
			for (int n = nFrom; n < nTo; n++)
			{
				// Every call passes an even nFrom, so n / 2 - nFrom / 2 counts frames from the
				// start of the range. With nFrom 10 and nFirstChannelFrame 0, samples 10 and 11
				// must be 0 and 0, and samples 12 and 13 must be 1 and -1.
				Assert.Equal(Channel(nFirstChannelFrame + n / 2 - nFrom / 2, n % 2), nSamples[n]);
			}
		}

		private T Get<T>(string strField)
		{
			// GetField returns null for a misspelled name, so a typo shows up here as a
			// NullReferenceException.
			return (T)typeof(Form1).GetField(strField, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_form);
		}

		private void Set(string strField, object value)
		{
			typeof(Form1).GetField(strField, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(m_form, value);
		}

		private void Call(string strHandler, EventArgs e)
		{
			// Handlers get a null sender. Reflection wraps anything they throw in a
			// TargetInvocationException.
			typeof(Form1).GetMethod(strHandler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(m_form, new object[] { null, e });
		}

		private void Click(string strButton)
		{
			// PerformClick does nothing on a disabled button, so without this check a test could
			// silently skip a step.
			Assert.True(Get<Button>(strButton).Enabled, strButton + " is enabled");
			Get<Button>(strButton).PerformClick();
		}

		private static object[] ItemsOf(ComboBox combo)
		{
			object[] items = new object[combo.Items.Count];
			combo.Items.CopyTo(items, 0);
			return items;
		}

		private static void Pump(int nMs)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (watch.ElapsedMilliseconds < nMs)
			{
				// Timer ticks and queued messages are handled only while this loop calls DoEvents.
				Application.DoEvents();
				Thread.Sleep(5);
			}
		}

		// Runs the action while a timer answers each window of the given type that opens; returns how many opened
		private static int Answer(string strForm, Action<Form> answer, Action action)
		{
			int nCount = 0;
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 100;
			// The tick also fires inside the modal loops of a message box or ShowDialog, because
			// those loops pump messages. This is how a dialog gets answered while action is still
			// blocked. Only the first matching window is answered on each tick.
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
				{
					if (form.GetType().Name == strForm && form.Visible)
					{
						nCount++;
						answer(form);
						break;
					}
				}
			};
			timer.Start();
			action();
			timer.Stop();
			return nCount;
		}

		private void Start()
		{
			m_form = new Form1();
			m_form.Show();
			// Gives the messages queued by showing the form 100 ms to be handled.
			Pump(100);
		}

		private int Duration()
		{
			string strDuration = Get<Label>("labelSoundDuration").Text;
			Assert.Matches(@"^Recording duration: \d\d:\d\d\.\d\d\d$", strDuration);
			// "Recording duration: " is 20 characters long, so for example "00:01.234" becomes
			// 1234 ms.
			return (int)TimeSpan.ParseExact(strDuration.Substring(20), @"mm\:ss\.fff", null).TotalMilliseconds;
		}

		// Records for nMs and waits for the reload that follows the stop
		private void Record(string strStartButton, int nMs)
		{
			Click(strStartButton);
			Pump(nMs);
			Click("buttonStopRecording");
			Pump(600);
		}

		private string RecordToFile(string strFormat, string strExtension, int nMs)
		{
			// Builds the handler name from the format, for example "radioButtonMP3_MouseUp", and
			// calls it with null arguments.
			Call("radioButton" + strFormat + "_MouseUp", null);
			string strPathname = Path.Combine(m_strFolder, "take" + strExtension);
			Set("m_strOutputPathname", strPathname);
			Record("buttonStartRecording", nMs);
			return strPathname;
		}

		/// <summary>
		/// glibc's mallinfo2. The field order of MallInfo must match glibc's struct mallinfo2,
		/// whose fields are all size_t.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("libc")]
		private static extern MallInfo mallinfo2();
		private struct MallInfo { public UIntPtr arena, ordblks, smblks, hblks, hblkhd, usmblks, fsmblks, uordblks, fordblks, keepcost; }

		// Asserts that 100 rounds of the action leave under half a megabyte more held by malloc, where
		// libgdiplus keeps its bitmaps: one waveform bitmap of a second's recording is some 15 KB
		private static void AssertFreed(Action round)
		{
			MallInfo info = mallinfo2();
			// uordblks counts bytes in use from the heap, and hblkhd counts bytes in mmap'd
			// blocks. Together they are what malloc currently holds.
			long nHeld = (long)info.uordblks + (long)info.hblkhd;
			for (int n = 0; n < 100; n++)
			{
				round();
			}
			info = mallinfo2();
			// The limit 1 << 19 is 524288 bytes. If all 100 rounds leaked a bitmap of about 15 KB,
			// about 1.5 MB would be held, well over it. The lower bound is long.MinValue, so a
			// drop in memory always passes.
			Assert.InRange((long)info.uordblks + (long)info.hblkhd - nHeld, long.MinValue, 1 << 19);
		}

		private static string Probe(string strPathname)
		{
			// Prints codec name, sample rate and channel count for each stream as bare CSV, for
			// example "mp3,44100,2".
			ProcessStartInfo info = new ProcessStartInfo("ffprobe", "-v error -show_entries stream=codec_name,sample_rate,channels -of csv=p=0 \"" + strPathname + "\"");
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			using (Process ffprobe = Process.Start(info))
			{
				string strOutput = ffprobe.StandardOutput.ReadToEnd().Trim();
				ffprobe.WaitForExit();
				return strOutput;
			}
		}

		[Fact]
		public void StartListsDevicesAndChannelsAndKeepsTheChannelPicked()
		{
			MakeChannel("Card A", "Left");
			MakeChannel("Card A", "Right");
			MakeChannel("Card B", "Line");
			Start();
			ComboBox comboDevices = Get<ComboBox>("comboInputDevices");
			ComboBox comboChannels = Get<ComboBox>("comboInputChannels");
			Assert.Equal(new object[] { "Card A", "Card B" }, ItemsOf(comboDevices));
			Assert.Equal(new object[] { "Left", "Right" }, ItemsOf(comboChannels));
			comboChannels.SelectedIndex = 1;
			// Choosing the second channel must set device 0's default channel in the recorder to
			// 1.
			Assert.Equal(1, Get<AudioSoundRecorder.AudioSoundRecorder>("audioSoundRecorder1").GetInputDeviceChannelDefault(0));
		}

		[Fact]
		public void DevicesThatCantBeUsedAreRefused()
		{
			// No device: the program says so and closes, without running on through the load
			Assert.Equal(1, Answer("MessageBoxForm", form => form.Close(), Start));
			Assert.Null(m_exception);
			Assert.True(m_form.IsDisposed);

			// A device with no readable channel: the previous device stays
			MakeChannel("Card A", "Left");
			Directory.CreateDirectory(Path.Combine(m_strFolder, "Card B"));
			// This file is not RIFF, so WavFile.Read returns null. With no other readable file,
			// VerifyDirectSoundInputDevice reports MMSYSERR_ERROR for Card B.
			File.WriteAllText(Path.Combine(m_strFolder, "Card B", "Noise.wav"), "not a WAV file");
			Start();
			ComboBox comboDevices = Get<ComboBox>("comboInputDevices");
			Assert.Equal(1, Answer("MessageBoxForm", form => form.Close(), () => comboDevices.SelectedIndex = 1));
			Assert.Equal(0, comboDevices.SelectedIndex);
			Assert.Equal(new object[] { "Left" }, ItemsOf(Get<ComboBox>("comboInputChannels")));
		}

		[Fact]
		public void RecordingInMemoryShowsDurationAndWaveform()
		{
			MakeChannel("Card", "Line");
			Start();
			Get<RadioButton>("radioButtonMemory").Checked = true;
			Record("buttonStartRecording", 1000);
			// The wide range allows for jitter in the timers and the pumping.
			Assert.InRange(Duration(), 900, 2000);
			Assert.NotEqual(IntPtr.Zero, Get<IntPtr>("m_hBitmapFull"));
			// One peak covers 20 ms and a partial block still counts. For example, 1013 ms gives
			// 50.65 blocks, rounded up to 51, and 51 lies within 50 to 51.
			Assert.InRange(Get<float>("m_nTotalWavePeaks"), Duration() / 20, Duration() / 20 + 1);
			Assert.Equal("Resume last recording session", Get<Button>("buttonPauseRecording").Text);

			// Painting, analysing, a new recording and a new format each free the waveform bitmaps they are done
			// with. Only painting needs the window shown; hidden, the progress bar isn't redrawn, which under Mono
			// holds memory of its own
			PictureBox pictureBox = Get<PictureBox>("pictureBoxFull");
			// A made-up analysis result with one peak per pixel, passed to the WaveAnalysisDone
			// handler in the rounds below.
			AudioSoundRecorder.WaveAnalysisDoneEventArgs done = new AudioSoundRecorder.WaveAnalysisDoneEventArgs { nTotalPeaksDetected = pictureBox.Width, fPeakDurationInMs = 20 };
			AssertFreed(() => pictureBox.Refresh());
			m_form.Hide();
			AssertFreed(() => typeof(Form1).GetMethod("AnalyzeSound", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(m_form, null));
			AssertFreed(() => { Call("audioSoundRecorder1_WaveAnalysisDone", done); Call("audioSoundRecorder1_RecordingStarted", EventArgs.Empty); });
			AssertFreed(() => { Call("audioSoundRecorder1_WaveAnalysisDone", done); Call("radioButtonWav_MouseUp", null); });
		}

		[Fact]
		public void RecordingToWavFileHoldsTheChannelsSamples()
		{
			MakeChannel("Card", "Line");
			Start();
			short[] nSamples = ReadWav(RecordToFile("Wav", ".wav", 800));
			// Uses the same integer formula as GetDuration: 35280 frames * 1000 / 44100 = 800 ms.
			Assert.Equal(Duration(), nSamples.Length / 2 * 1000 / 44100);
			// CHANNEL_FRAMES * 4 samples is 22050 frames, twice the channel's length. More than
			// that means the channel wrapped at least twice.
			Assert.True(nSamples.Length > CHANNEL_FRAMES * 4, "the channel is looped");
			AssertChannel(nSamples, 0, nSamples.Length, 0);
		}

		[Fact]
		public void PausedStretchIsNotRecorded()
		{
			MakeChannel("Card", "Line");
			Start();
			Get<RadioButton>("radioButtonMemory").Checked = true;
			Click("buttonStartRecording");
			Pump(500);
			Click("buttonPauseRecording");
			Assert.Equal("Resume", Get<Button>("buttonPauseRecording").Text);
			Pump(1500);
			// The button now reads "Resume", so this resumes the session. The 1500 ms pause is not
			// captured, which leaves about 500 + 500 ms.
			Record("buttonPauseRecording", 500);
			Assert.InRange(Duration(), 900, 2000);
		}

		[Fact]
		public void FinalizationErrorLeavesTheDisplay()
		{
			MakeChannel("Card", "Line");
			Start();
			Set("m_strOutputPathname", Path.Combine(m_strFolder, "missing", "take.wav"));
			Record("buttonStartRecording", 300);
			// The missing subfolder makes creating the file throw. WriteOutput turns that into
			// MMSYSERR_ERROR.
			Assert.Equal("Recording duration: -", Get<Label>("labelSoundDuration").Text);
		}

		[Fact]
		public void EncodedFormatsAreWrittenByTheirCodec()
		{
			MakeChannel("Card", "Line");
			Start();
			// Each call switches the format through its radio button handler and records a new
			// take.
			Assert.StartsWith("mp3,44100,2", Probe(RecordToFile("MP3", ".mp3", 300)));
			Assert.StartsWith("wmav2,44100,2", Probe(RecordToFile("Wma", ".wma", 300)));
			Assert.StartsWith("vorbis,44100,2", Probe(RecordToFile("Ogg", ".ogg", 300)));
			Assert.StartsWith("aac,44100,2", Probe(RecordToFile("Aac", ".aac", 300)));
			Assert.False(Get<RadioButton>("radioButtonMemory").Enabled);
			Assert.True(Get<RadioButton>("radioButtonFile").Checked);
		}

		[Fact]
		public void InstalledCodecIsTheOneChosenInTheDialog()
		{
			MakeChannel("Card", "Line");
			Start();
			// Cancel falls back to WAV
			Assert.Equal(1, Answer("FormACMCodecs", form => ((Button)form.CancelButton).PerformClick(), () => Call("radioButtonInstalledCodec_MouseUp", null)));
			Assert.True(Get<RadioButton>("radioButtonWav").Checked);

			Assert.Equal(1, Answer("FormACMCodecs", form =>
			{
				ListBox[] lists = { (ListBox)form.Controls["listBoxCodecs"], (ListBox)form.Controls["listBoxFormats"] };
				// Index 1 in each list is "IMA ADPCM" and "22050 Hz, Mono". Through
				// AcmCodecs.GetArguments that becomes adpcm_ima_wav, -ar 22050 and -ac 1, which
				// the probe below checks.
				lists[0].SelectedIndex = 1;
				lists[1].SelectedIndex = 1;
				Assert.Equal(new object[] { "IMA ADPCM", "22050 Hz, Mono" }, new[] { lists[0].SelectedItem, lists[1].SelectedItem });
				((Button)form.AcceptButton).PerformClick();
			}, () => Call("radioButtonInstalledCodec_MouseUp", null)));
			string strPathname = Path.Combine(m_strFolder, "take.wav");
			Set("m_strOutputPathname", strPathname);
			Record("buttonStartRecording", 300);
			Assert.Equal("adpcm_ima_wav,22050,1", Probe(strPathname));
		}

		// Records about two seconds to a file, picks the middle of the waveform and rewinds there
		private string RecordAndRewind()
		{
			MakeChannel("Card", "Line");
			Start();
			string strPathname = RecordToFile("Wav", ".wav", 2000);
			PictureBox pictureBox = Get<PictureBox>("pictureBoxFull");
			// A left click followed by a right click must leave no rewind position and the Rewind
			// button disabled.
			Call("pictureBoxFull_MouseDown", new MouseEventArgs(MouseButtons.Left, 1, 30, 10, 0));
			Call("pictureBoxFull_MouseDown", new MouseEventArgs(MouseButtons.Right, 1, 30, 10, 0));
			Assert.Equal("Rewind position: -", Get<Label>("labelRewindPosition").Text);
			Assert.False(Get<Button>("buttonRewind").Enabled);
			Call("pictureBoxFull_MouseDown", new MouseEventArgs(MouseButtons.Left, 1, pictureBox.Width / 2, 10, 0));
			int nPosition = Get<int>("m_nRewindPosInMs");
			// Each pixel stands for 20 ms here. For example, a width of 100 gives x = 50, which is
			// 1000 ms.
			Assert.Equal(pictureBox.Width / 2 * 20, nPosition);
			// The "00:0" prefix holds only for positions under 10 seconds.
			Assert.Equal("Rewind position: 00:0" + nPosition / 1000 + "." + (nPosition % 1000).ToString("000"), Get<Label>("labelRewindPosition").Text);
			Click("buttonRewind");
			Pump(600);
			Assert.Equal(nPosition, Duration());
			// Frames are ms * 44.1. nPosition is a multiple of 20, so nPosition * 441 / 10 is
			// exact: 1000 ms gives 44100 frames, the same as MsToSamples / 2.
			Assert.Equal(nPosition * 441 / 10, ReadWav(strPathname).Length / 2);
			return strPathname;
		}

		[Fact]
		public void RewindCutsTheRecordingAtThePointClicked()
		{
			RecordAndRewind();
		}

		[Fact]
		public void ResumeAfterRewindAppendsTheNewSession()
		{
			string strPathname = RecordAndRewind();
			int nKept = ReadWav(strPathname).Length;
			Record("buttonPauseRecording", 500);
			short[] nSamples = ReadWav(strPathname);
			// 500 ms of recording should add about 44100 stereo samples. The range runs from 35280
			// to 132300 samples.
			Assert.InRange(nSamples.Length - nKept, 44100 * 2 * 4 / 10, 44100 * 2 * 15 / 10);
			AssertChannel(nSamples, 0, nKept, 0);
			// A new session restarts the channel at frame 0, so the appended part starts again at
			// the pattern's first frame.
			AssertChannel(nSamples, nKept, nSamples.Length, 0);
		}

		[Fact]
		public void PlaybackStoppedEarlyHoldsTheStartOfTheSound()
		{
			MakeChannel("Card", "Line");
			Start();
			Get<RadioButton>("radioButtonMemory").Checked = true;
			Record("buttonStartRecording", 1500);
			Click("buttonPlay");
			Pump(500);
			Click("buttonStop");
			// Stopping rewrites the header with the bytes played so far, so ReadWav sees the right
			// length.
			short[] nSamples = ReadWav(Path.Combine(m_strFolder, "playback.wav"));
			// About 500 ms of playback, allowing between 0.4 s and 1.2 s of frames.
			Assert.InRange(nSamples.Length / 2, 44100 * 4 / 10, 44100 * 12 / 10);
			AssertChannel(nSamples, 0, nSamples.Length, 0);
		}
	}

}
