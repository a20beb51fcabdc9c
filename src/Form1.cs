/*
 * A Windows Forms window that drives an AudioSoundRecorder component to record from a chosen input
 * device and channel, in a chosen encoding, either to a file or into memory, and then cut the
 * recording back to a chosen point. Start, pause, resume and stop requests go to the component,
 * and the buttons and status label are updated only from the component's events. When finalization
 * or a truncating edit succeeds, a one-shot timer runs waveform analysis, which yields a GDI
 * bitmap handle painted into the picture box. Clicking the picture turns a pixel into a
 * millisecond position that the rewind button uses. The handle in m_hBitmapFull is deleted before
 * every replacement, and m_nTotalWavePeaks of zero means there is no waveform to show.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace RewindRecPos
{
	/// <summary>
	/// Notice that this sample is drafted in C#.  To use this code in a non .NET language (for example
	/// C++) you should rewrite this code by yourself.
	/// </summary>
	/// <summary>
	/// Description of Form1.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ComboBox comboInputChannels;
		private System.Windows.Forms.ComboBox comboInputDevices;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Button buttonStopRecording;
		private System.Windows.Forms.Button buttonStartRecording;
		private AudioSoundRecorder.AudioSoundRecorder audioSoundRecorder1;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
		/// <summary>
		/// Designer variable used to keep track of non-visual components.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.RadioButton radioButtonWav;
		private System.Windows.Forms.RadioButton radioButtonMP3;
		private System.Windows.Forms.RadioButton radioButtonWma;
		private System.Windows.Forms.RadioButton radioButtonOgg;
		private System.Windows.Forms.RadioButton radioButtonAac;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Button buttonStop;
		private System.Windows.Forms.Button buttonPlay;
		private System.Windows.Forms.Label labelSize;
		private System.Windows.Forms.Button buttonBrowse;
		private System.Windows.Forms.RadioButton radioButtonMemory;
		private System.Windows.Forms.RadioButton radioButtonFile;
		private System.Windows.Forms.Label labelSoundDuration;
		private System.Windows.Forms.Label labelStatus;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button buttonRewind;
		private System.Windows.Forms.Label labelRewindPosition;
		private System.Windows.Forms.Timer timerReload;
		private System.Windows.Forms.PictureBox pictureBoxFull;
		private System.Windows.Forms.Button buttonPauseRecording;
		private System.Windows.Forms.RadioButton radioButtonInstalledCodec;
		/// <summary>
		/// Index of the input device passed to every device and channel call; it changes only after
		/// VerifyDirectSoundInputDevice accepts the new device.
		/// </summary>
		private short m_nCurrInputDevice;
		/// <summary>
		/// Channel index within m_nCurrInputDevice; it matches the index in comboInputChannels
		/// because that combo is filled in channel order.
		/// </summary>
		private short m_nCurrInputChannel;
		/// <summary>
		/// Encoding chosen by the format radio buttons; it is applied to EncodeFormats.ForRecording
		/// only when a new session starts.
		/// </summary>
		private AudioSoundRecorder.enumEncodingFormats m_nOutputFormat;
		/// <summary>
		/// Output file path; empty means none has been chosen yet, so starting a file recording
		/// opens the Save As dialog first.
		/// </summary>
		private string m_strOutputPathname;
		/// <summary>
		/// GDI bitmap handle from CreateMemoryBitmapView, owned by this form and released with
		/// DeleteObject; IntPtr.Zero means no waveform bitmap.
		/// </summary>
		private IntPtr m_hBitmapFull;
		/// <summary>
		/// Peak count reported by the last analysis; zero stops DrawWaveform and
		/// pictureBoxFull_MouseDown.
		/// </summary>
		private float m_nTotalWavePeaks;
		/// <summary>
		/// Duration of one analyzer peak, used to convert a clicked pixel into milliseconds.
		/// </summary>
		private float m_fPeakDurationInMs;
		/// <summary>
		/// X coordinate of the green rewind cursor; 0 when no position is selected.
		/// </summary>
		private int m_nRewindPosInPixels;
		/// <summary>
		/// Rewind position passed to RequestReduceToRange as the end of the kept range.
		/// </summary>
		private int m_nRewindPosInMs;		

		/// <summary>
		/// Releases the GDI bitmap handles produced by the waveform analyzer.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("gdi32.dll")]
		public static extern bool DeleteObject(IntPtr hObject);		

		/// <summary>
		/// Sets the path to empty rather than null, because the start and resume code read its
		/// Length.
		/// </summary>
		public Form1()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();

			m_strOutputPathname = "";
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Forms Designer generated code
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Form1));
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.comboInputChannels = new System.Windows.Forms.ComboBox();
			this.comboInputDevices = new System.Windows.Forms.ComboBox();
			this.label12 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.buttonStopRecording = new System.Windows.Forms.Button();
			this.buttonStartRecording = new System.Windows.Forms.Button();
			this.audioSoundRecorder1 = new AudioSoundRecorder.AudioSoundRecorder();
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.radioButtonInstalledCodec = new System.Windows.Forms.RadioButton();
			this.radioButtonAac = new System.Windows.Forms.RadioButton();
			this.radioButtonOgg = new System.Windows.Forms.RadioButton();
			this.radioButtonWma = new System.Windows.Forms.RadioButton();
			this.radioButtonMP3 = new System.Windows.Forms.RadioButton();
			this.radioButtonWav = new System.Windows.Forms.RadioButton();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.labelSoundDuration = new System.Windows.Forms.Label();
			this.buttonStop = new System.Windows.Forms.Button();
			this.buttonPlay = new System.Windows.Forms.Button();
			this.labelSize = new System.Windows.Forms.Label();
			this.buttonBrowse = new System.Windows.Forms.Button();
			this.radioButtonMemory = new System.Windows.Forms.RadioButton();
			this.radioButtonFile = new System.Windows.Forms.RadioButton();
			this.buttonPauseRecording = new System.Windows.Forms.Button();
			this.labelStatus = new System.Windows.Forms.Label();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.label1 = new System.Windows.Forms.Label();
			this.buttonRewind = new System.Windows.Forms.Button();
			this.labelRewindPosition = new System.Windows.Forms.Label();
			this.timerReload = new System.Windows.Forms.Timer(this.components);
			this.pictureBoxFull = new System.Windows.Forms.PictureBox();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.comboInputChannels,
																					this.comboInputDevices,
																					this.label12,
																					this.label11});
			this.groupBox1.Location = new System.Drawing.Point(32, 56);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(248, 112);
			this.groupBox1.TabIndex = 54;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Input settings";
			// 
			// comboInputChannels
			// 
			this.comboInputChannels.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboInputChannels.Location = new System.Drawing.Point(8, 80);
			this.comboInputChannels.Name = "comboInputChannels";
			this.comboInputChannels.Size = new System.Drawing.Size(224, 21);
			this.comboInputChannels.TabIndex = 3;
			this.comboInputChannels.SelectedIndexChanged += new System.EventHandler(this.comboInputChannels_SelectedIndexChanged);
			// 
			// comboInputDevices
			// 
			this.comboInputDevices.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboInputDevices.Location = new System.Drawing.Point(8, 40);
			this.comboInputDevices.Name = "comboInputDevices";
			this.comboInputDevices.Size = new System.Drawing.Size(224, 21);
			this.comboInputDevices.TabIndex = 2;
			this.comboInputDevices.SelectedIndexChanged += new System.EventHandler(this.comboInputDevices_SelectedIndexChanged);
			// 
			// label12
			// 
			this.label12.Location = new System.Drawing.Point(8, 64);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(216, 24);
			this.label12.TabIndex = 1;
			this.label12.Text = "Input channels for selected input device";
			// 
			// label11
			// 
			this.label11.Location = new System.Drawing.Point(8, 24);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(224, 24);
			this.label11.TabIndex = 0;
			this.label11.Text = "Input devices";
			// 
			// label10
			// 
			this.label10.Location = new System.Drawing.Point(0, 8);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(512, 40);
			this.label10.TabIndex = 53;
			this.label10.Text = "This sample demonstrates how to perform a recording session (44100 Hz, Stereo, 16 " +
				"bits) whose output can be kept in memory or stored  inside a disk file. The reco" +
				"rding session can then be rewinded to a specific position and restarted.";
			this.label10.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// buttonStopRecording
			// 
			this.buttonStopRecording.Enabled = false;
			this.buttonStopRecording.Location = new System.Drawing.Point(376, 176);
			this.buttonStopRecording.Name = "buttonStopRecording";
			this.buttonStopRecording.Size = new System.Drawing.Size(136, 40);
			this.buttonStopRecording.TabIndex = 56;
			this.buttonStopRecording.Text = "Stop recording session";
			this.buttonStopRecording.Click += new System.EventHandler(this.buttonStopRecording_Click);
			// 
			// buttonStartRecording
			// 
			this.buttonStartRecording.Location = new System.Drawing.Point(72, 176);
			this.buttonStartRecording.Name = "buttonStartRecording";
			this.buttonStartRecording.Size = new System.Drawing.Size(136, 40);
			this.buttonStartRecording.TabIndex = 55;
			this.buttonStartRecording.Text = "Start new recording session";
			this.buttonStartRecording.Click += new System.EventHandler(this.buttonStartRecording_Click);
			// 
			// audioSoundRecorder1
			// 
			this.audioSoundRecorder1.EncodeAacCustomString = null;
			this.audioSoundRecorder1.EncodeAacMode = AudioSoundRecorder.enumAacEncodeModes.AAC_ENC_MODE_CBR_PROFILE_LC;
			this.audioSoundRecorder1.EncodeAacQuality = 0;
			this.audioSoundRecorder1.EncodeAacWrapInMP4 = false;
			this.audioSoundRecorder1.EncodeFormatForCdRipping = AudioSoundRecorder.enumEncodingFormats.AE_WAV;
			this.audioSoundRecorder1.EncodeFormatForExporting = AudioSoundRecorder.enumEncodingFormats.AE_WAV;
			this.audioSoundRecorder1.EncodeFormatForRecording = AudioSoundRecorder.enumEncodingFormats.AE_WAV;
			this.audioSoundRecorder1.EncodeMp3ABR = 0;
			this.audioSoundRecorder1.EncodeMp3CBR = 0;
			this.audioSoundRecorder1.EncodeMp3CustomString = null;
			this.audioSoundRecorder1.EncodeMp3Downmix = false;
			this.audioSoundRecorder1.EncodeMp3Mode = AudioSoundRecorder.enumMp3EncodeModes.MP3_ENC_MODE_VBR;
			this.audioSoundRecorder1.EncodeMp3Presets = AudioSoundRecorder.enumMp3EncodePresets.MP3_PRESET_INSANE;
			this.audioSoundRecorder1.EncodeOggBitrate = -1;
			this.audioSoundRecorder1.EncodeOggCustomString = "";
			this.audioSoundRecorder1.EncodeOggDownmix = false;
			this.audioSoundRecorder1.EncodeOggMode = AudioSoundRecorder.enumOggEncodeModes.OGG_ENC_MODE_VBR;
			this.audioSoundRecorder1.EncodeOggQuality = 3;
			this.audioSoundRecorder1.EncodeOggResampleFreq = -1;
			this.audioSoundRecorder1.EncodeWmaCBR = -1;
			this.audioSoundRecorder1.EncodeWmaMode = AudioSoundRecorder.enumWmaEncodeModes.WMA_ENC_MODE_VBR;
			this.audioSoundRecorder1.EncodeWmaVBRQuality = 100;
			this.audioSoundRecorder1.Location = new System.Drawing.Point(16, 488);
			this.audioSoundRecorder1.Name = "audioSoundRecorder1";
			this.audioSoundRecorder1.SilenceThreshold = ((short)(0));
			this.audioSoundRecorder1.Size = new System.Drawing.Size(48, 48);
			this.audioSoundRecorder1.TabIndex = 57;
			this.audioSoundRecorder1.WaveAnalysisDone += new AudioSoundRecorder.AudioSoundRecorder.WaveAnalysisDoneEventHandler(this.audioSoundRecorder1_WaveAnalysisDone);
			this.audioSoundRecorder1.RecordingFinalizationStarted += new AudioSoundRecorder.AudioSoundRecorder.EventHandler(this.audioSoundRecorder1_RecordingFinalizationStarted);
			this.audioSoundRecorder1.RecordingFinalizationDone += new AudioSoundRecorder.AudioSoundRecorder.RecordingFinalizationDoneEventHandler(this.audioSoundRecorder1_RecordingFinalizationDone);
			this.audioSoundRecorder1.SoundEditStarted += new AudioSoundRecorder.AudioSoundRecorder.SoundEditStartedEventHandler(this.audioSoundRecorder1_SoundEditStarted);
			this.audioSoundRecorder1.WaveAnalysisPerc += new AudioSoundRecorder.AudioSoundRecorder.WaveAnalysisPercEventHandler(this.audioSoundRecorder1_WaveAnalysisPerc);
			this.audioSoundRecorder1.RecordingPaused += new AudioSoundRecorder.AudioSoundRecorder.EventHandler(this.audioSoundRecorder1_RecordingPaused);
			this.audioSoundRecorder1.WaveAnalysisStart += new AudioSoundRecorder.AudioSoundRecorder.EventHandler(this.audioSoundRecorder1_WaveAnalysisStart);
			this.audioSoundRecorder1.RecordingStopped += new AudioSoundRecorder.AudioSoundRecorder.RecordingStoppedEventHandler(this.audioSoundRecorder1_RecordingStopped);
			this.audioSoundRecorder1.SoundEditDone += new AudioSoundRecorder.AudioSoundRecorder.SoundEditDoneEventHandler(this.audioSoundRecorder1_SoundEditDone);
			this.audioSoundRecorder1.RecordingStarted += new AudioSoundRecorder.AudioSoundRecorder.EventHandler(this.audioSoundRecorder1_RecordingStarted);
			this.audioSoundRecorder1.RecordingResumed += new AudioSoundRecorder.AudioSoundRecorder.EventHandler(this.audioSoundRecorder1_RecordingResumed);
			this.audioSoundRecorder1.RecordingSize += new AudioSoundRecorder.AudioSoundRecorder.RecordingSizeEventHandler(this.audioSoundRecorder1_RecordingSize);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.radioButtonInstalledCodec,
																					this.radioButtonAac,
																					this.radioButtonOgg,
																					this.radioButtonWma,
																					this.radioButtonMP3,
																					this.radioButtonWav});
			this.groupBox2.Location = new System.Drawing.Point(304, 56);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(248, 112);
			this.groupBox2.TabIndex = 65;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Recording format";
			// 
			// radioButtonInstalledCodec
			// 
			this.radioButtonInstalledCodec.Location = new System.Drawing.Point(96, 72);
			this.radioButtonInstalledCodec.Name = "radioButtonInstalledCodec";
			this.radioButtonInstalledCodec.Size = new System.Drawing.Size(144, 24);
			this.radioButtonInstalledCodec.TabIndex = 5;
			this.radioButtonInstalledCodec.Text = "Installed Codec (ACM)";
			this.radioButtonInstalledCodec.MouseUp += new System.Windows.Forms.MouseEventHandler(this.radioButtonInstalledCodec_MouseUp);
			// 
			// radioButtonAac
			// 
			this.radioButtonAac.Location = new System.Drawing.Point(16, 72);
			this.radioButtonAac.Name = "radioButtonAac";
			this.radioButtonAac.Size = new System.Drawing.Size(72, 24);
			this.radioButtonAac.TabIndex = 4;
			this.radioButtonAac.Text = "AAC";
			this.radioButtonAac.MouseUp += new System.Windows.Forms.MouseEventHandler(this.radioButtonAac_MouseUp);
			// 
			// radioButtonOgg
			// 
			this.radioButtonOgg.Location = new System.Drawing.Point(96, 48);
			this.radioButtonOgg.Name = "radioButtonOgg";
			this.radioButtonOgg.Size = new System.Drawing.Size(88, 24);
			this.radioButtonOgg.TabIndex = 3;
			this.radioButtonOgg.Text = "OGG Vorbis";
			this.radioButtonOgg.MouseUp += new System.Windows.Forms.MouseEventHandler(this.radioButtonOgg_MouseUp);
			// 
			// radioButtonWma
			// 
			this.radioButtonWma.Location = new System.Drawing.Point(96, 24);
			this.radioButtonWma.Name = "radioButtonWma";
			this.radioButtonWma.Size = new System.Drawing.Size(72, 24);
			this.radioButtonWma.TabIndex = 2;
			this.radioButtonWma.Text = "WMA";
			this.radioButtonWma.MouseUp += new System.Windows.Forms.MouseEventHandler(this.radioButtonWma_MouseUp);
			// 
			// radioButtonMP3
			// 
			this.radioButtonMP3.Location = new System.Drawing.Point(16, 48);
			this.radioButtonMP3.Name = "radioButtonMP3";
			this.radioButtonMP3.Size = new System.Drawing.Size(72, 24);
			this.radioButtonMP3.TabIndex = 1;
			this.radioButtonMP3.Text = "MP3";
			this.radioButtonMP3.MouseUp += new System.Windows.Forms.MouseEventHandler(this.radioButtonMP3_MouseUp);
			// 
			// radioButtonWav
			// 
			this.radioButtonWav.Location = new System.Drawing.Point(16, 24);
			this.radioButtonWav.Name = "radioButtonWav";
			this.radioButtonWav.Size = new System.Drawing.Size(72, 24);
			this.radioButtonWav.TabIndex = 0;
			this.radioButtonWav.Text = "WAV";
			this.radioButtonWav.MouseUp += new System.Windows.Forms.MouseEventHandler(this.radioButtonWav_MouseUp);
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.labelSoundDuration,
																					this.buttonStop,
																					this.buttonPlay,
																					this.labelSize,
																					this.buttonBrowse,
																					this.radioButtonMemory,
																					this.radioButtonFile});
			this.groupBox3.Location = new System.Drawing.Point(12, 224);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(560, 104);
			this.groupBox3.TabIndex = 66;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Recording results";
			// 
			// labelSoundDuration
			// 
			this.labelSoundDuration.Enabled = false;
			this.labelSoundDuration.Location = new System.Drawing.Point(264, 40);
			this.labelSoundDuration.Name = "labelSoundDuration";
			this.labelSoundDuration.Size = new System.Drawing.Size(192, 16);
			this.labelSoundDuration.TabIndex = 72;
			this.labelSoundDuration.Text = "Recording duration: -";
			// 
			// buttonStop
			// 
			this.buttonStop.Enabled = false;
			this.buttonStop.Location = new System.Drawing.Point(294, 72);
			this.buttonStop.Name = "buttonStop";
			this.buttonStop.Size = new System.Drawing.Size(104, 24);
			this.buttonStop.TabIndex = 71;
			this.buttonStop.Text = "Stop";
			this.buttonStop.Click += new System.EventHandler(this.buttonStop_Click);
			// 
			// buttonPlay
			// 
			this.buttonPlay.Enabled = false;
			this.buttonPlay.Location = new System.Drawing.Point(162, 72);
			this.buttonPlay.Name = "buttonPlay";
			this.buttonPlay.Size = new System.Drawing.Size(104, 24);
			this.buttonPlay.TabIndex = 69;
			this.buttonPlay.Text = "Playback";
			this.buttonPlay.Click += new System.EventHandler(this.buttonPlay_Click);
			// 
			// labelSize
			// 
			this.labelSize.Location = new System.Drawing.Point(264, 16);
			this.labelSize.Name = "labelSize";
			this.labelSize.Size = new System.Drawing.Size(192, 16);
			this.labelSize.TabIndex = 68;
			this.labelSize.Text = "Recording size in bytes: -";
			// 
			// buttonBrowse
			// 
			this.buttonBrowse.Location = new System.Drawing.Point(160, 24);
			this.buttonBrowse.Name = "buttonBrowse";
			this.buttonBrowse.Size = new System.Drawing.Size(40, 24);
			this.buttonBrowse.TabIndex = 67;
			this.buttonBrowse.Text = "...";
			this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
			// 
			// radioButtonMemory
			// 
			this.radioButtonMemory.Location = new System.Drawing.Point(24, 48);
			this.radioButtonMemory.Name = "radioButtonMemory";
			this.radioButtonMemory.Size = new System.Drawing.Size(128, 24);
			this.radioButtonMemory.TabIndex = 66;
			this.radioButtonMemory.Text = "Record in memory";
			this.radioButtonMemory.CheckedChanged += new System.EventHandler(this.radioButtonMemory_CheckedChanged);
			// 
			// radioButtonFile
			// 
			this.radioButtonFile.Location = new System.Drawing.Point(24, 24);
			this.radioButtonFile.Name = "radioButtonFile";
			this.radioButtonFile.Size = new System.Drawing.Size(128, 24);
			this.radioButtonFile.TabIndex = 65;
			this.radioButtonFile.Text = "Record to file";
			this.radioButtonFile.CheckedChanged += new System.EventHandler(this.radioButtonFile_CheckedChanged);
			// 
			// buttonPauseRecording
			// 
			this.buttonPauseRecording.Enabled = false;
			this.buttonPauseRecording.Location = new System.Drawing.Point(224, 176);
			this.buttonPauseRecording.Name = "buttonPauseRecording";
			this.buttonPauseRecording.Size = new System.Drawing.Size(136, 40);
			this.buttonPauseRecording.TabIndex = 67;
			this.buttonPauseRecording.Text = "Pause";
			this.buttonPauseRecording.Click += new System.EventHandler(this.buttonPauseRecording_Click);
			// 
			// labelStatus
			// 
			this.labelStatus.Location = new System.Drawing.Point(184, 336);
			this.labelStatus.Name = "labelStatus";
			this.labelStatus.Size = new System.Drawing.Size(216, 16);
			this.labelStatus.TabIndex = 68;
			this.labelStatus.Text = "Status: Idle";
			this.labelStatus.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(184, 352);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(216, 16);
			this.progressBar1.TabIndex = 69;
			this.progressBar1.Visible = false;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(112, 376);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(344, 32);
			this.label1.TabIndex = 70;
			this.label1.Text = "Select a rewind position pressing the mouse left button or remove any rewind posi" +
				"tion pressing the mouse right button.";
			this.label1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// buttonRewind
			// 
			this.buttonRewind.Enabled = false;
			this.buttonRewind.Location = new System.Drawing.Point(208, 504);
			this.buttonRewind.Name = "buttonRewind";
			this.buttonRewind.Size = new System.Drawing.Size(168, 32);
			this.buttonRewind.TabIndex = 72;
			this.buttonRewind.Text = "Rewind to selected position";
			this.buttonRewind.Click += new System.EventHandler(this.buttonRewind_Click);
			// 
			// labelRewindPosition
			// 
			this.labelRewindPosition.Enabled = false;
			this.labelRewindPosition.Location = new System.Drawing.Point(168, 488);
			this.labelRewindPosition.Name = "labelRewindPosition";
			this.labelRewindPosition.Size = new System.Drawing.Size(248, 16);
			this.labelRewindPosition.TabIndex = 71;
			this.labelRewindPosition.Text = "Rewind position: -";
			this.labelRewindPosition.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// timerReload
			// 
			this.timerReload.Interval = 200;
			this.timerReload.Tick += new System.EventHandler(this.timerReload_Tick);
			// 
			// pictureBoxFull
			// 
			this.pictureBoxFull.BackColor = System.Drawing.Color.Black;
			this.pictureBoxFull.Location = new System.Drawing.Point(8, 408);
			this.pictureBoxFull.Name = "pictureBoxFull";
			this.pictureBoxFull.Size = new System.Drawing.Size(568, 72);
			this.pictureBoxFull.TabIndex = 73;
			this.pictureBoxFull.TabStop = false;
			this.pictureBoxFull.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBoxFull_Paint);
			this.pictureBoxFull.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBoxFull_MouseDown);
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(584, 541);
			this.Controls.Add(this.pictureBoxFull);
			this.Controls.Add(this.buttonRewind);
			this.Controls.Add(this.labelRewindPosition);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.labelStatus);
			this.Controls.Add(this.buttonPauseRecording);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.audioSoundRecorder1);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.label10);
			this.Controls.Add(this.buttonStopRecording);
			this.Controls.Add(this.buttonStartRecording);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "Form1";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Simple Recorder with rewind capabilities";
			this.Load += new System.EventHandler(this.Form1_Load);
			this.Closed += new System.EventHandler(this.Form1_Closed);
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			// Runs the message loop on an STA thread, which Windows Forms and its common dialogs
			// require.
			Application.Run(new Form1());
		}

#region low level methods

		/// <summary>
		/// Fills the channel combo with the current device's channels and selects the device's
		/// default channel. The combo was just cleared, so setting SelectedIndex raises
		/// comboInputChannels_SelectedIndexChanged, and that handler writes the same channel back
		/// as the default.
		/// </summary>
		private void UpdateInputCombos()
		{
			// Clearing first keeps a device switch from appending to the previous device's channel
			// list.
			comboInputChannels.Items.Clear();

			short nInputChannelsCount, nCont;
			string strChannelDescription;

			nInputChannelsCount = audioSoundRecorder1.GetInputDeviceChannelsCount(m_nCurrInputDevice);
			for (nCont = 0; nCont < nInputChannelsCount; nCont++)
			{            
				strChannelDescription = audioSoundRecorder1.GetInputDeviceChannelDesc(m_nCurrInputDevice, nCont);
				comboInputChannels.Items.Add(strChannelDescription);
			}
			m_nCurrInputChannel = audioSoundRecorder1.GetInputDeviceChannelDefault(m_nCurrInputDevice);
			comboInputChannels.SelectedIndex = m_nCurrInputChannel;

			audioSoundRecorder1.GetSupportedRecordFormatsCount(m_nCurrInputDevice);
		}

		//Sound Object can also draw it's full waveform
		private void DrawWaveform(System.Drawing.Graphics graphics, bool bTotal)
		{
			// no need to paint empty analyzer!
			if (m_nTotalWavePeaks == 0) 
			{
				return;
			}

			Pen cursor_pen = new Pen(Color.DarkGreen, 1);
			int nSoundWidth = pictureBoxFull.Width;
			int nSoundHeight = pictureBoxFull.Height;
			Bitmap lBitmap;
    
			Image lImage = Image.FromHbitmap(m_hBitmapFull);
			lBitmap = new Bitmap(lImage, nSoundWidth, nSoundHeight);
			graphics.DrawImage(lBitmap, 0, 0, nSoundWidth, nSoundHeight);
			// With no rewind position the cursor sits at x = 0, along the left edge.
			graphics.DrawLine(cursor_pen, m_nRewindPosInPixels, 0, m_nRewindPosInPixels, nSoundHeight);
			lBitmap.Dispose();
			lImage.Dispose();
			cursor_pen.Dispose();
		}

		/// <summary>
		/// Releases the old bitmap, blanks the box, and picks an analyzer resolution from the
		/// recorded duration. The result arrives asynchronously through the WaveAnalysisStart,
		/// WaveAnalysisPerc and WaveAnalysisDone events.
		/// </summary>
		private void AnalyzeSound()
		{            
			//Analyze the sound
			if (m_hBitmapFull != IntPtr.Zero) 
			{
				DeleteObject(m_hBitmapFull);
			}
			m_hBitmapFull = IntPtr.Zero;
			pictureBoxFull.Refresh();
			labelStatus.Text = "Status: Analyzing waveform ...";

			int nTotalSoundTime;
			nTotalSoundTime = audioSoundRecorder1.RecordedSound.GetDuration();
			AudioSoundRecorder.enumAnalyzerResolutions nAnalyzerResolution;

			// Duration bands in milliseconds: up to 1000 is LOW, up to 10000 is MED, up to 300000
			// is HI, and longer is REALTIME. For example, a 5000 ms take gets MED.
			if (nTotalSoundTime <= 1000)
				nAnalyzerResolution = AudioSoundRecorder.enumAnalyzerResolutions.WAV_ANALYZER_RESOLUTION_LOW_20MS;
			else if ((nTotalSoundTime > 1000) && (nTotalSoundTime <= 10000)) 
				nAnalyzerResolution = AudioSoundRecorder.enumAnalyzerResolutions.WAV_ANALYZER_RESOLUTION_MED_20MS;
			else if ((nTotalSoundTime > 10000) && (nTotalSoundTime <= 300000))
				nAnalyzerResolution = AudioSoundRecorder.enumAnalyzerResolutions.WAV_ANALYZER_RESOLUTION_HI_20MS;
			else
				nAnalyzerResolution = AudioSoundRecorder.enumAnalyzerResolutions.WAV_ANALYZER_RESOLUTION_REALTIME_20MS;

			AudioSoundRecorder.WANALYZER_GENERAL_SETTINGS stSettings = new AudioSoundRecorder.WANALYZER_GENERAL_SETTINGS();
			// Reads the current general settings before changing only the resolution, so the other
			// analyzer settings are written back unchanged.
			audioSoundRecorder1.DisplayWaveformAnalyzer.SettingsGeneralGet(ref stSettings);
			stSettings.nResolution = nAnalyzerResolution;
			audioSoundRecorder1.DisplayWaveformAnalyzer.SettingsGeneralSet(stSettings);

			audioSoundRecorder1.DisplayWaveformAnalyzer.AnalyzeFullSound();
		}

		/// <summary>
		/// Discards the current recording and all state derived from it whenever the format or
		/// destination changes. It clears the output path so the next file recording asks for one,
		/// resets the rewind position and peak count, frees the bitmap handle, and disables
		/// playback and rewind controls.
		/// </summary>
		private void ResetFormat(AudioSoundRecorder.enumEncodingFormats nFormat)
		{
			m_nOutputFormat = nFormat;
			m_strOutputPathname = "";

			buttonPauseRecording.Enabled = false;
			buttonPauseRecording.Text = "Pause";

			//Finish
			audioSoundRecorder1.RecordedSound.FreeMemory();
		
			//Init object
			m_nRewindPosInPixels = 0;
			m_nRewindPosInMs = 0;
			// A zero peak count makes the painting and click handlers ignore the picture box until
			// a new analysis completes.
			m_nTotalWavePeaks = 0;
			if (m_hBitmapFull != IntPtr.Zero) 
			{
				DeleteObject(m_hBitmapFull);
			}
			m_hBitmapFull = IntPtr.Zero;
			pictureBoxFull.Refresh();

			labelSize.Text = "Recording size in bytes: -";
			labelSoundDuration.Text = "Recording duration: -";
			labelSoundDuration.Enabled = false;

			labelRewindPosition.Enabled = false;
			buttonRewind.Enabled = false;
			buttonPlay.Enabled = false;
			buttonStop.Enabled = false;
		}
		#endregion

		/// <summary>
		/// Closes the form if there is no input device. Otherwise it initializes the recording
		/// system, lists the devices and selects device 0. That selection raises
		/// comboInputDevices_SelectedIndexChanged, which verifies the device and fills the channels
		/// before the explicit UpdateInputCombos call.
		/// </summary>
		private void Form1_Load(object sender, System.EventArgs e)		{

			//Controllo se ci sono dispositivi di input
			short nCount = audioSoundRecorder1.GetInputDevicesCount();
			if (nCount == 0)
			{
				MessageBox.Show("No input device detected and/or connected: the program will now close. Please, try to plug a microphone into the sound card or an external audio device into the Line-In before launching again the program.");			
				this.Close();
				return;
			}
            // Runs before any device description is read.
            audioSoundRecorder1.InitRecordingSystem();
			for (short nCont = 0; nCont < nCount; nCont++)
			{
				string strDesc;
				strDesc = audioSoundRecorder1.GetInputDeviceDesc(nCont);
				comboInputDevices.Items.Add(strDesc);
			}
			m_nCurrInputDevice = 0;
			comboInputDevices.SelectedIndex = m_nCurrInputDevice;
			
			UpdateInputCombos();

			// Raises radioButtonFile_CheckedChanged, so ResetFormat runs with whatever
			// m_nOutputFormat holds at this point; the next line then sets the format to WAV.
			radioButtonFile.Checked = true;

			//init default recording format
			m_nOutputFormat = AudioSoundRecorder.enumEncodingFormats.AE_WAV;
			// Setting Checked in code does not raise MouseUp, so the WAV format is also stored in
			// m_nOutputFormat directly.
			radioButtonWav.Checked = true;
			audioSoundRecorder1.EncodeFormats.ACM.InitCodecs();

			m_hBitmapFull = IntPtr.Zero;
			m_nTotalWavePeaks = 0;
			m_nRewindPosInPixels = 0;
			m_nRewindPosInMs = 0;
		}

		/// <summary>
		/// Frees the last analyzer bitmap; no other code releases it when the window closes.
		/// </summary>
		private void Form1_Closed(object sender, System.EventArgs e)
		{
			//kill bitmap
			if (m_hBitmapFull != IntPtr.Zero) 
			{
				DeleteObject(m_hBitmapFull);
			}
		}

		/// <summary>
		/// Sets the dialog filter and the default extension from m_nOutputFormat, with ACM output
		/// saved as .wav. A chosen name keeps its own extension only if its fourth-last character
		/// is a dot, so "take.mp3" is used as is, while "take1" becomes "take1.mp3" when MP3 is
		/// selected.
		/// </summary>
		private void buttonBrowse_Click(object sender, System.EventArgs e)
		{
			//Such as Save As dialog box is opened to read the output filename.
			string strSuggestedExtension = "";
			switch (m_nOutputFormat) 
			{
				case AudioSoundRecorder.enumEncodingFormats.AE_WAV: 
					saveFileDialog1.Filter = "WAV format (*.wav)|*.wav|All files (*.*)|*.*";
					strSuggestedExtension = ".wav";
					break;
				case AudioSoundRecorder.enumEncodingFormats.AE_MP3: 
					saveFileDialog1.Filter = "MP3 format (*.mp3)|*.mp3|All files (*.*)|*.*";
					strSuggestedExtension = ".mp3";
					break;
				case AudioSoundRecorder.enumEncodingFormats.AE_WMA: 
					saveFileDialog1.Filter = "WMA format (*.wma)|*.wma|All files (*.*)|*.*";
					strSuggestedExtension = ".wma";
					break;
				case AudioSoundRecorder.enumEncodingFormats.AE_OGG: 
					saveFileDialog1.Filter = "OGG Vorbis format (*.ogg)|*.ogg|All files (*.*)|*.*";
					strSuggestedExtension = ".ogg";
					break;
				case AudioSoundRecorder.enumEncodingFormats.AE_AAC: 
					saveFileDialog1.Filter = "AAC format (*.aac)|*.aac|All files (*.*)|*.*";
					strSuggestedExtension = ".aac";
					break;
				case AudioSoundRecorder.enumEncodingFormats.AE_ACM: 
					saveFileDialog1.Filter = "WAV format (*.wav)|*.wav|All files (*.*)|*.*";
					strSuggestedExtension = ".wav";
					break;
			}

			saveFileDialog1.FilterIndex = 0;
			// Clearing the name first means an empty name afterwards signals Cancel, and
			// m_strOutputPathname is then left unchanged.
			saveFileDialog1.FileName = "";
			saveFileDialog1.ShowDialog(); 

			if (saveFileDialog1.FileName != "")
			{
				string strExtension;
				strExtension = saveFileDialog1.FileName.Substring(saveFileDialog1.FileName.Length - 4, 4);
				strExtension = strExtension.ToLower();
				string strPoint;
				strPoint = strExtension.Substring(0, 1);
				//The user specify custom extension
				if (strPoint == ".") 
				{
					m_strOutputPathname = saveFileDialog1.FileName;
				}
				else
				{
					//The user doesn't specify any extension
					m_strOutputPathname = saveFileDialog1.FileName + strSuggestedExtension;
				}
			}

		}

		/// <summary>
		/// Starts a fresh session rather than appending to the previous one. A file destination
		/// needs a path, and the dialog is shown if none is set. The encoding is applied just
		/// before the start call, and the buttons change only when RecordingStarted fires.
		/// </summary>
		private void buttonStartRecording_Click(object sender, System.EventArgs e)
		{
            
			// Set recording size to zero.
			labelSize.Text = "Recording size in bytes: 0";

			//Start recording operation (no regular encoding or file split active)
			string strOutputPathname;
			audioSoundRecorder1.SetRecordingMode(AudioSoundRecorder.enumRecordingModes.REC_MODE_FISRT_TIME);
			if (radioButtonFile.Checked) 
			{
				// If there is not a current pathname valid, display Save As Dialog box
				if (m_strOutputPathname.Length == 0) 
				{
					//Recording in file
					//Such as Save As dialog box is opened to read the output filename.
					buttonBrowse_Click(sender, e);
					// If the user press the Cancel button, the save as dialog
					// return an empty string: in this case, we have to do not
					// execute the StartFromDirectSoundDevice() function, in fact
					// if there is no pathname to store the output file the helper
					// object show an error message!
					if (m_strOutputPathname.Length == 0)
					{
						return;
					}
				}
				// The same path is reused by later sessions until ResetFormat clears it.
				strOutputPathname = m_strOutputPathname;
			}
			else 
			{
				// An empty pathname tells the component to record into memory.
				strOutputPathname = "";
			}
		
			//Start a new recording session
			audioSoundRecorder1.EncodeFormats.ForRecording = m_nOutputFormat;
			audioSoundRecorder1.StartFromDirectSoundDevice(m_nCurrInputDevice, m_nCurrInputChannel, strOutputPathname);

		}

		/// <summary>
		/// Stopping leads to the RecordingStopped and finalization events, which update the UI and
		/// trigger the waveform reload.
		/// </summary>
		private void buttonStopRecording_Click(object sender, System.EventArgs e)
		{
			//Stop the current recording session

			audioSoundRecorder1.Stop();

		}

		private void buttonPlay_Click(object sender, System.EventArgs e)
		{
            
			//Playback the sound from current sound object
			audioSoundRecorder1.RecordedSound.Play();

		}

		/// <summary>
		/// The action depends on the button caption, so these strings must match the captions set
		/// in ResetFormat and the recording event handlers. "Pause" pauses the session. "Resume
		/// last recording session", set after a stop, appends a new session in resume mode to the
		/// same file or memory. Any other caption, which is "Resume" from RecordingPaused, resumes
		/// a paused session.
		/// </summary>
		private void buttonPauseRecording_Click(object sender, System.EventArgs e)
		{
			//Pause the current recording session
			if (buttonPauseRecording.Text == "Pause") 
			{
				audioSoundRecorder1.Pause();
			}
			else if (buttonPauseRecording.Text == "Resume last recording session") 
			{
				audioSoundRecorder1.SetRecordingMode(AudioSoundRecorder.enumRecordingModes.REC_MODE_RESUME);
				string strOutputPathname;
				if (radioButtonFile.Checked) 
				{
					strOutputPathname = m_strOutputPathname;
				}
				else
				{
					strOutputPathname = "";
				}
				// The destination is chosen the same way as in buttonStartRecording_Click: the
				// stored path for a file, or empty for memory.
				audioSoundRecorder1.StartFromInputDevice(strOutputPathname);
			}
			else
			{
				//Resume the current recording session
				audioSoundRecorder1.Resume();
			}

		}

		private void buttonStop_Click(object sender, System.EventArgs e)
		{
			//Stop sound playback
			audioSoundRecorder1.RecordedSound.Stop();

		}

		/// <summary>
		/// e.nDataSize is shown as given, in bytes.
		/// </summary>
		private void audioSoundRecorder1_RecordingSize(object sender, AudioSoundRecorder.RecordingSizeEventArgs e) {
			
			//Display the recording size in bytes
			labelSize.Text = "Recording size in bytes: " + e.nDataSize;

		}

		/// <summary>
		/// Deletes the previous waveform bitmap because it no longer matches the sound being
		/// recorded, and disables playback while recording.
		/// </summary>
		private void audioSoundRecorder1_RecordingStarted(object sender, EventArgs e) {
			//Update dialog status variable
			buttonStopRecording.Enabled = true;
			buttonStartRecording.Enabled = false;
			buttonPauseRecording.Enabled = true;
			buttonPauseRecording.Text = "Pause";
			buttonPlay.Enabled = false;
			buttonStop.Enabled = false;
			if (m_hBitmapFull != IntPtr.Zero) 
			{
				DeleteObject(m_hBitmapFull);
			}
			m_hBitmapFull = IntPtr.Zero;
			pictureBoxFull.Refresh();

			//Clear results
			labelSize.Text = "Recording size in bytes: -";
			labelSoundDuration.Text = "Recording duration: -";
			labelSoundDuration.Enabled = false;
			labelStatus.Text = "Status: Recording...";
		}

		/// <summary>
		/// This caption sends the next pause click to the Resume branch.
		/// </summary>
		private void audioSoundRecorder1_RecordingPaused(object sender, EventArgs e) {
			buttonPauseRecording.Text = "Resume";
			labelStatus.Text = "Status: Paused";
		}

		private void audioSoundRecorder1_RecordingResumed(object sender, EventArgs e) {
			//Update dialog status variable
			buttonStopRecording.Enabled = true;
			buttonStartRecording.Enabled = false;
			buttonPauseRecording.Enabled = true;
			buttonPauseRecording.Text = "Pause";
			buttonPlay.Enabled = false;
			buttonStop.Enabled = false;
			labelStatus.Text = "Status: Recording...";
		}

		/// <summary>
		/// Pause stays enabled after a stop, with the caption that makes the next click append in
		/// resume mode.
		/// </summary>
		private void audioSoundRecorder1_RecordingStopped(object sender, AudioSoundRecorder.RecordingStoppedEventArgs e) {
			//Update dialog status variable
			buttonStopRecording.Enabled = false;
			buttonStartRecording.Enabled = true;
			buttonPauseRecording.Enabled = true;
			buttonPauseRecording.Text = "Resume last recording session";
			buttonPlay.Enabled = true;
			buttonStop.Enabled = true;
			labelStatus.Text = "Status: Idle";
		}

		/// <summary>
		/// Only the reduce command, which the rewind button issues, gets its own status text.
		/// </summary>
		private void audioSoundRecorder1_SoundEditStarted(object sender, AudioSoundRecorder.SoundEditStartedEventArgs e) {

			if (e.nCommand == AudioSoundRecorder.enumSoundEditCommands.WAV_EDIT_CMD_REDUCE) 
			{
				labelStatus.Text = "Status: Rewinding...";
			}

		}

		/// <summary>
		/// The status returns to Idle after any edit, but only a successful reduce starts
		/// timerReload, which re-analyzes the shortened sound a short time later.
		/// </summary>
		private void audioSoundRecorder1_SoundEditDone(object sender, AudioSoundRecorder.SoundEditDoneEventArgs e) {
			labelStatus.Text = "Status: Idle";

			if (e.nCommand == AudioSoundRecorder.enumSoundEditCommands.WAV_EDIT_CMD_REDUCE) 
			{
				if (e.bResult) 
				{
					timerReload.Enabled = true;
				}
			}

		}

		/// <summary>
		/// A device is adopted only if verification returns MMSYSERR_NOERROR. Otherwise the combo
		/// is set back to the previous index, which raises this handler again for the old device.
		/// </summary>
		private void comboInputDevices_SelectedIndexChanged(object sender, System.EventArgs e) {
			short nNewInputDeviceIndex;
			nNewInputDeviceIndex = (short)(comboInputDevices.SelectedIndex);

			if (audioSoundRecorder1.VerifyDirectSoundInputDevice(nNewInputDeviceIndex) == AudioSoundRecorder.enumErrorCodes.MMSYSERR_NOERROR) 
			{
				m_nCurrInputDevice = nNewInputDeviceIndex;
				UpdateInputCombos();
			}
			else 
			{
				MessageBox.Show("The selected device is not accessible");
				comboInputDevices.SelectedIndex = m_nCurrInputDevice;
			}

		}

		/// <summary>
		/// The choice is written as the device's default channel, the same value UpdateInputCombos
		/// reads back when the device is selected again.
		/// </summary>
		private void comboInputChannels_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			m_nCurrInputChannel = (short)(comboInputChannels.SelectedIndex);
			audioSoundRecorder1.SetInputDeviceChannelDefault(m_nCurrInputDevice, m_nCurrInputChannel);
		}

		/// <summary>
		/// Paints only after an analysis has produced a bitmap handle.
		/// </summary>
		private void pictureBoxFull_Paint(object sender, System.Windows.Forms.PaintEventArgs e) {
			if (m_hBitmapFull != IntPtr.Zero) 
			{
				DrawWaveform(e.Graphics, true);
			}
		}

		/// <summary>
		/// The format buttons react on MouseUp, so checking them from code, as Form1_Load and the
		/// ACM cancel path do, does not call ResetFormat. Every click resets the format, even on
		/// the button already checked.
		/// </summary>
		private void radioButtonWav_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
			ResetFormat(AudioSoundRecorder.enumEncodingFormats.AE_WAV);
			radioButtonMemory.Enabled = true;
		}

		private void radioButtonMP3_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
			ResetFormat(AudioSoundRecorder.enumEncodingFormats.AE_MP3);
			radioButtonMemory.Enabled = true;
		}

		private void radioButtonWma_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
			ResetFormat(AudioSoundRecorder.enumEncodingFormats.AE_WMA);
			radioButtonMemory.Enabled = true;
		}

		private void radioButtonOgg_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
			ResetFormat(AudioSoundRecorder.enumEncodingFormats.AE_OGG);
			radioButtonMemory.Enabled = true;
		}

		/// <summary>
		/// AAC forces file output: memory recording is disabled, and checking the file button
		/// raises its CheckedChanged handler, which resets again.
		/// </summary>
		private void radioButtonAac_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
			ResetFormat(AudioSoundRecorder.enumEncodingFormats.AE_AAC);
			radioButtonMemory.Enabled = false;
			//Force to store the recorded data to file
			radioButtonFile.Checked = true;
			radioButtonMemory.Checked = false;
		}

		/// <summary>
		/// After resetting to ACM, a dialog picks the codec and format. Cancel reverts to WAV, and
		/// OK configures CBR mode with the codec and format indices the dialog exposes.
		/// </summary>
		private void radioButtonInstalledCodec_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
			ResetFormat(AudioSoundRecorder.enumEncodingFormats.AE_ACM);
			radioButtonMemory.Enabled = true;

			//Specify which Codec and format the program has to be used
			FormACMCodecs objDialog = new FormACMCodecs();
			objDialog.m_recorder = audioSoundRecorder1;
			System.Windows.Forms.DialogResult objResult = objDialog.ShowDialog();
			if (objResult == DialogResult.Cancel)
			{
				radioButtonWav.Checked = true;
				ResetFormat(AudioSoundRecorder.enumEncodingFormats.AE_WAV);
				return;
			}
			audioSoundRecorder1.EncodeFormats.ACM.EncodeMode = AudioSoundRecorder.enumAcmEncodeModes.ACM_ENC_MODE_CBR;
			audioSoundRecorder1.EncodeFormats.ACM.CodecIndex = objDialog.m_ACMCodec;
			audioSoundRecorder1.EncodeFormats.ACM.CodecFormatIndex = objDialog.m_ACMCodecFormat;
		}

		/// <summary>
		/// The percentage goes straight into progressBar1.
		/// </summary>
		private void audioSoundRecorder1_WaveAnalysisPerc(object sender, AudioSoundRecorder.WaveAnalysisPercEventArgs e) {
			//This event is sent periodically during sound analysis
			progressBar1.Value = e.nPercentage;
		}

		/// <summary>
		/// Refresh repaints the label at once instead of waiting for the next paint.
		/// </summary>
		private void audioSoundRecorder1_WaveAnalysisStart(object sender, EventArgs e) {
			//The waveform analysis is started
			labelStatus.Text = "Status: Analyzing waveform...";
			progressBar1.Visible = true;
			labelStatus.Refresh();
		}

		/// <summary>
		/// Sizes the box to one pixel per peak, capped at 545 pixels. For example, 300 peaks give a
		/// 300-pixel box, and 2000 peaks give 545 pixels. The old handle is then deleted, and a new
		/// bitmap is rendered at exactly the box size.
		/// </summary>
		private void audioSoundRecorder1_WaveAnalysisDone(object sender, AudioSoundRecorder.WaveAnalysisDoneEventArgs e) {
			//The waveform analysis is completed

			m_nTotalWavePeaks = e.nTotalPeaksDetected;
			if (m_nTotalWavePeaks < 545)
			{
				pictureBoxFull.Width = (int)m_nTotalWavePeaks;
			}
			else
            {
				pictureBoxFull.Width = 545;
			}
    
			m_fPeakDurationInMs = e.fPeakDurationInMs;
			if (m_hBitmapFull != IntPtr.Zero) 
			{
    			DeleteObject(m_hBitmapFull);
			}
			m_hBitmapFull = audioSoundRecorder1.DisplayWaveformAnalyzer.CreateMemoryBitmapView(0, -1, pictureBoxFull.Width, pictureBoxFull.Height, AudioSoundRecorder.enumWaveformTypes.WAV_ANALYZER_FULL_WAVE_VIEW);
			pictureBoxFull.Refresh();

			progressBar1.Visible = false;
			labelStatus.Text = "Status: Idle";
			labelStatus.Refresh();
		}

		/// <summary>
		/// Keeps the range from 0 to the selected millisecond. Completion is reported through
		/// SoundEditStarted and SoundEditDone.
		/// </summary>
		private void buttonRewind_Click(object sender, System.EventArgs e) {
			//Rewind the sound multimedia object to the specified position in milliseconds
			audioSoundRecorder1.RecordedSound.RequestReduceToRange(0, m_nRewindPosInMs);
		}

		/// <summary>
		/// A left click sets the rewind position from the click's X, a right click clears it, and
		/// other buttons are ignored.
		/// </summary>
		private void pictureBoxFull_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
			if (m_nTotalWavePeaks == 0) 
			{
				return;
			}

			//If the user pess the right button we have to clear any rewind position, else
			//if the user pess the left button we had to define a rewind position using the
			//selected position inside the bitmap view
			if (e.Button == MouseButtons.Left) 
			{
				m_nRewindPosInPixels = e.X;
			}
			else if (e.Button == MouseButtons.Right) 
			{
				//Remove rewind position
				m_nRewindPosInPixels = 0;
				m_nRewindPosInMs = 0;
				labelRewindPosition.Text = "Rewind position: -";
				labelRewindPosition.Enabled = false;
				buttonRewind.Enabled = false;
				pictureBoxFull.Refresh();
				return;
			}
			else
			{
				return;
			}
			
			/*Display rewind position time*/
			labelRewindPosition.Enabled = true;
			buttonRewind.Enabled = true;
    
			float fPeaksPerPixel;
			if (pictureBoxFull.Width < m_nTotalWavePeaks) 
			{
				// This stays 1 when the box is at least as wide as the peak count, because the box
				// was then sized to one pixel per peak.
				fPeaksPerPixel = m_nTotalWavePeaks / pictureBoxFull.Width;
			}
			else 
			{
				fPeaksPerPixel = 1;
			}
			float fPixelDurationInMs;
			// For example, 1090 peaks in a 545-pixel box give 2 peaks per pixel. With 20 ms per
			// peak that is 40 ms per pixel, so a click at x = 100 gives a rewind position of 4000
			// ms.
			fPixelDurationInMs = m_fPeakDurationInMs * fPeaksPerPixel;

			//Using the current mouse position and the waveanalyzer object resolution, get rewind position in milliseconds
			m_nRewindPosInMs = (int)(fPixelDurationInMs * m_nRewindPosInPixels);
            			
			//Display indexes
			labelRewindPosition.Text = "Rewind position: " + audioSoundRecorder1.GetFormattedTime(m_nRewindPosInMs, false, true);

			//update wave analyzer bitmap with the new indexes
			pictureBoxFull.Refresh();
		}

		/// <summary>
		/// The timer is disabled first so it fires only once per trigger, which comes from a
		/// successful finalization or rewind. It then clears the rewind selection, starts
		/// re-analysis and shows the new duration.
		/// </summary>
		private void timerReload_Tick(object sender, System.EventArgs e) {
			//Delay recording reload after a rewind operation
			timerReload.Enabled = false;

			//Update GUI
			m_nRewindPosInPixels = 0;
			m_nRewindPosInMs = 0;
			labelRewindPosition.Text = "Rewind position: -";
			labelRewindPosition.Enabled = false;
			buttonRewind.Enabled = false;

			//Analyze
			AnalyzeSound();

			//Display recording duration
			labelSoundDuration.Enabled = true;
			labelSoundDuration.Text = "Recording duration: " + audioSoundRecorder1.RecordedSound.GetFormattedDuration(false, true);
		}

		/// <summary>
		/// Toggling the destination raises this handler and the other radio's handler, so
		/// ResetFormat runs for each change while the format is kept.
		/// </summary>
		private void radioButtonFile_CheckedChanged(object sender, System.EventArgs e) {
			ResetFormat(m_nOutputFormat);
		}

		private void radioButtonMemory_CheckedChanged(object sender, System.EventArgs e) {
			ResetFormat(m_nOutputFormat);
		}

		/// <summary>
		/// Only a successful finalization starts the timer that loads the waveform and duration.
		/// </summary>
		private void audioSoundRecorder1_RecordingFinalizationDone(object sender, AudioSoundRecorder.RecordingFinalizationDoneEventArgs e) {

			if (e.nResult == AudioSoundRecorder.enumErrorCodes.MMSYSERR_NOERROR)
			{
				//Load the new sound file into sound analyzer & relative GUI controls
				timerReload.Enabled = true;
			}

		}

		/// <summary>
		/// Finalization follows a stop; the UI reload waits for RecordingFinalizationDone.
		/// </summary>
		private void audioSoundRecorder1_RecordingFinalizationStarted(object sender, EventArgs e) {
			labelStatus.Text = "Status: Finalizing recording session...";

		}

	}
}
