/*
 * Lets the user pick a codec and one of its formats from what m_recorder's ACM object reports.
 * m_recorder must be set before the form loads, because Load reads from it. Selecting a codec
 * refills the format list, and this includes the first selection that Load makes itself. OK copies
 * both selected indexes into m_ACMCodec and m_ACMCodecFormat. Cancel leaves those fields as they
 * were.
 */
using System;
using System.Windows.Forms;

namespace RewindRecPos
{
	/// <summary>
	/// Lets the user choose one of the installed codecs (ACM) and one of its formats.
	/// </summary>
	public class FormACMCodecs : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ListBox listBoxCodecs;
		private System.Windows.Forms.ListBox listBoxFormats;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		public AudioSoundRecorder.AudioSoundRecorder m_recorder;
		public short m_ACMCodec;
		public short m_ACMCodecFormat;

		public FormACMCodecs()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
		}

		#region Windows Forms Designer generated code
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.listBoxCodecs = new System.Windows.Forms.ListBox();
			this.listBoxFormats = new System.Windows.Forms.ListBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(200, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Installed codecs";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(216, 8);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(200, 16);
			this.label2.TabIndex = 2;
			this.label2.Text = "Formats of the selected codec";
			// 
			// listBoxCodecs
			// 
			this.listBoxCodecs.Location = new System.Drawing.Point(8, 24);
			this.listBoxCodecs.Name = "listBoxCodecs";
			this.listBoxCodecs.Size = new System.Drawing.Size(200, 108);
			this.listBoxCodecs.TabIndex = 1;
			this.listBoxCodecs.SelectedIndexChanged += new System.EventHandler(this.listBoxCodecs_SelectedIndexChanged);
			// 
			// listBoxFormats
			// 
			this.listBoxFormats.Location = new System.Drawing.Point(216, 24);
			this.listBoxFormats.Name = "listBoxFormats";
			this.listBoxFormats.Size = new System.Drawing.Size(200, 108);
			this.listBoxFormats.TabIndex = 3;
			// 
			// buttonOK
			// 
			this.buttonOK.Location = new System.Drawing.Point(120, 144);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(88, 24);
			this.buttonOK.TabIndex = 4;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(216, 144);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(88, 24);
			this.buttonCancel.TabIndex = 5;
			this.buttonCancel.Text = "Cancel";
			// 
			// FormACMCodecs
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(424, 176);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.listBoxFormats);
			this.Controls.Add(this.listBoxCodecs);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormACMCodecs";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Installed Codec (ACM)";
			this.Load += new System.EventHandler(this.FormACMCodecs_Load);
			this.ResumeLayout(false);

		}
		#endregion

		private void FormACMCodecs_Load(object sender, System.EventArgs e)
		{
			//List the installed codecs and select the first one
			short nCount = m_recorder.EncodeFormats.ACM.GetCodecsCount();
			for (short nCont = 0; nCont < nCount; nCont++)
			{
				listBoxCodecs.Items.Add(m_recorder.EncodeFormats.ACM.GetCodecDesc(nCont));
			}
			if (nCount > 0)
			{
				listBoxCodecs.SelectedIndex = 0;
			}
		}

		private void listBoxCodecs_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			//List the formats of the selected codec
			listBoxFormats.Items.Clear();
			short nCodec = (short)listBoxCodecs.SelectedIndex;
			short nCount = m_recorder.EncodeFormats.ACM.GetCodecFormatsCount(nCodec);
			for (short nCont = 0; nCont < nCount; nCont++)
			{
				listBoxFormats.Items.Add(m_recorder.EncodeFormats.ACM.GetCodecFormatDesc(nCodec, nCont));
			}
			if (nCount > 0)
			{
				listBoxFormats.SelectedIndex = 0;
			}
		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			//Keep the choice
			m_ACMCodec = (short)listBoxCodecs.SelectedIndex;
			// If a list is empty, nothing is selected and the stored index is -1.
			m_ACMCodecFormat = (short)listBoxFormats.SelectedIndex;
			// Setting DialogResult on a form shown with ShowDialog closes it and returns this
			// value to the caller.
			this.DialogResult = DialogResult.OK;
		}
	}
}
