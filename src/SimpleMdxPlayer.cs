/*
 * A Windows Forms test player that opens one wave file, builds either a static or a streaming
 * sound buffer for it on a DirectSound device, and drives Play, Pause and Stop on that buffer. The
 * device is created when the form loads and is passed to every buffer the form builds, and the
 * form disposes both when it is disposed. Controls unlock in stages: choosing a file enables
 * buffer creation, creating a buffer enables the play controls, and playing locks file and buffer
 * selection until Stop.
 */
namespace GalroRel.MdxDirectSound
{
    using System;
    using System.Windows.Forms;
    using Microsoft.DirectX.DirectSound;
    using GalroRel.Riff;
    /// <summary>
    /// SimpleMdxPlayer is used to test MdxDirectSound.dll. It is the 
    /// simplest of players possible, whose purpose is just to verify 
    /// that MdxDirectSound.dll works as intended. It will create 
    /// either static or streaming buffers for playback.
    /// </summary>
    public class SimpleMdxPlayer : Form
    {
        /// <summary>Required designer variable.</summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Directory of the last chosen file, reused as the dialog's starting folder on the next
        /// open; empty until a file is chosen.
        /// </summary>
        string m_PathToSoundFile = String.Empty;                // Path that sound file was taken from.

        /// <summary>
        /// Full path handed to whichever buffer constructor runs.
        /// </summary>
        string m_SelectedFilePathAndName = String.Empty;        // Sound file path.

        /// <summary>
        /// Replaced on each Create Buffer click, with the previous buffer disposed first.
        /// </summary>
        MdxSoundBuffer m_Buffer = null;                         // SoundBuffer that lifetime is managed here.

        /// <summary>
        /// Set in the Load handler and passed to every buffer constructor.
        /// </summary>
        Device m_MDXDevice = null;                              // Directsound Device

        private System.Windows.Forms.Label lblSoundFile;
        private System.Windows.Forms.Button btnOpenFile;
        private System.Windows.Forms.Label lblBufSize;
        private System.Windows.Forms.Button btnPlay;
        private System.Windows.Forms.Button btnPause;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.RadioButton rdoBtnStatic;
        private System.Windows.Forms.RadioButton rdoBtnStreaming;
        private System.Windows.Forms.Button btnCreateBuf;
        
        public SimpleMdxPlayer()
        {
            InitializeComponent();

            // At start only file selection is available.
            EnableFileSelectUI(true);
            EnableBufferUI(false);
            EnablePlayUI(false);
        }
        #region Windows Form Designer generated
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Owned objects are released only on an explicit dispose, not on the finalizer path.
            if (disposing)
            {
                if (m_Buffer != null)
                {
                    m_Buffer.Dispose();
                }
                if (m_MDXDevice != null)
                {
                    m_MDXDevice.Dispose();
                    m_MDXDevice = null;
                }

                if (components != null) 
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblSoundFile = new System.Windows.Forms.Label();
            this.btnOpenFile = new System.Windows.Forms.Button();
            this.rdoBtnStatic = new System.Windows.Forms.RadioButton();
            this.rdoBtnStreaming = new System.Windows.Forms.RadioButton();
            this.lblBufSize = new System.Windows.Forms.Label();
            this.btnPlay = new System.Windows.Forms.Button();
            this.btnPause = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.btnCreateBuf = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblSoundFile
            // 
            this.lblSoundFile.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblSoundFile.Location = new System.Drawing.Point(112, 32);
            this.lblSoundFile.Name = "lblSoundFile";
            this.lblSoundFile.Size = new System.Drawing.Size(200, 24);
            this.lblSoundFile.TabIndex = 0;
            this.lblSoundFile.Text = "no file selected.";
            this.lblSoundFile.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnOpenFile
            // 
            this.btnOpenFile.Location = new System.Drawing.Point(16, 32);
            this.btnOpenFile.Name = "btnOpenFile";
            this.btnOpenFile.Size = new System.Drawing.Size(80, 24);
            this.btnOpenFile.TabIndex = 1;
            this.btnOpenFile.Text = "&Open File";
            this.btnOpenFile.Click += new System.EventHandler(this.btnOpenFile_Click);
            // 
            // rdoBtnStatic
            // 
            this.rdoBtnStatic.Checked = true;
            this.rdoBtnStatic.Location = new System.Drawing.Point(112, 80);
            this.rdoBtnStatic.Name = "rdoBtnStatic";
            this.rdoBtnStatic.Size = new System.Drawing.Size(80, 24);
            this.rdoBtnStatic.TabIndex = 6;
            this.rdoBtnStatic.TabStop = true;
            this.rdoBtnStatic.Text = "Static";
            // 
            // rdoBtnStreaming
            // 
            this.rdoBtnStreaming.Location = new System.Drawing.Point(112, 104);
            this.rdoBtnStreaming.Name = "rdoBtnStreaming";
            this.rdoBtnStreaming.Size = new System.Drawing.Size(80, 24);
            this.rdoBtnStreaming.TabIndex = 7;
            this.rdoBtnStreaming.Text = "Streaming";
            // 
            // lblBufSize
            // 
            this.lblBufSize.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblBufSize.Location = new System.Drawing.Point(208, 88);
            this.lblBufSize.Name = "lblBufSize";
            this.lblBufSize.Size = new System.Drawing.Size(104, 24);
            this.lblBufSize.TabIndex = 8;
            this.lblBufSize.Text = "Buffer Size (KB)";
            this.lblBufSize.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnPlay
            // 
            this.btnPlay.Location = new System.Drawing.Point(40, 160);
            this.btnPlay.Name = "btnPlay";
            this.btnPlay.Size = new System.Drawing.Size(64, 24);
            this.btnPlay.TabIndex = 10;
            this.btnPlay.Text = "&Play";
            this.btnPlay.Click += new System.EventHandler(this.btnPlay_Click);
            // 
            // btnPause
            // 
            this.btnPause.Location = new System.Drawing.Point(140, 160);
            this.btnPause.Name = "btnPause";
            this.btnPause.Size = new System.Drawing.Size(64, 24);
            this.btnPause.TabIndex = 11;
            this.btnPause.Text = "Pa&use";
            this.btnPause.Click += new System.EventHandler(this.btnPause_Click);
            // 
            // btnStop
            // 
            this.btnStop.Location = new System.Drawing.Point(240, 160);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(64, 24);
            this.btnStop.TabIndex = 12;
            this.btnStop.Text = "&Stop";
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // btnCreateBuf
            // 
            this.btnCreateBuf.Location = new System.Drawing.Point(16, 88);
            this.btnCreateBuf.Name = "btnCreateBuf";
            this.btnCreateBuf.Size = new System.Drawing.Size(80, 24);
            this.btnCreateBuf.TabIndex = 9;
            this.btnCreateBuf.Text = "Create Buffer";
            this.btnCreateBuf.Click += new System.EventHandler(this.btnCreateBuf_Click);
            // 
            // SimpleMdxPlayer
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(336, 213);
            this.Controls.Add(this.btnCreateBuf);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.btnPause);
            this.Controls.Add(this.btnPlay);
            this.Controls.Add(this.lblBufSize);
            this.Controls.Add(this.rdoBtnStreaming);
            this.Controls.Add(this.rdoBtnStatic);
            this.Controls.Add(this.btnOpenFile);
            this.Controls.Add(this.lblSoundFile);
            this.Name = "SimpleMdxPlayer";
            this.Text = "SimpleMdxPlayer";
            this.Load += new System.EventHandler(this.SimpleMdxPlayer_Load);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Windows Forms and its common dialogs need a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main() 
        {
            Application.Run(new SimpleMdxPlayer());
        }

        private void SimpleMdxPlayer_Load(object sender, System.EventArgs e)
        {
            try
            {
                m_MDXDevice = new Device();
                // Priority level ties the device to this form's window; a cooperative level must
                // be set before buffers are created on the device.
                m_MDXDevice.SetCooperativeLevel(this, CooperativeLevel.Priority);
            }
            catch
            {
                // Any failure to create or configure the device ends the application.
                MessageBox.Show("Cannot find sound device. Application will exit.");
                Close();
            }
        }

        private void btnOpenFile_Click(object sender, System.EventArgs e)
        {

            OpenFileDialog fDlg = new OpenFileDialog();
            fDlg.InitialDirectory = m_PathToSoundFile;
            fDlg.Filter = "Wave files(*.wav)|*.wav";
            // Cancel keeps the previous file and leaves the controls as they were.
            if(DialogResult.Cancel == fDlg.ShowDialog())
            {
                return;
            }
            m_PathToSoundFile = System.IO.Path.GetDirectoryName(fDlg.FileName);
            lblSoundFile.Text = System.IO.Path.GetFileName(fDlg.FileName);
            m_SelectedFilePathAndName = fDlg.FileName;

            EnableBufferUI(true);
            // A newly chosen file needs a new buffer, so playback stays off until one is built.
            EnablePlayUI(false);
        }

        private void btnCreateBuf_Click(object sender, System.EventArgs e)
        {
            // Play controls stay off unless creation succeeds, because each failure branch returns
            // before they are re-enabled.
            EnablePlayUI(false);

            if (rdoBtnStatic.Checked)
            {
                BufferDescription desc = new BufferDescription();
                // GlobalFocus keeps the buffer audible while the form does not have focus.
                desc.GlobalFocus = true;

                if (null != m_Buffer)
                {
                    m_Buffer.Dispose();
                }
                try
                {
                    m_Buffer = new StaticSoundBuffer(m_SelectedFilePathAndName, 
                        desc, m_MDXDevice);
                }
                catch (OutOfMemoryException)
                {
                    if (m_Buffer != null)
                    {
                        m_Buffer.Dispose();
                    }
                    return;
                }
                catch (ArgumentException) 
                {
                    if (m_Buffer != null)
                    {
                        m_Buffer.Dispose();
                    }
                    return;
                } 
            }
            else
            {
                if (m_Buffer != null)
                {
                    m_Buffer.Dispose();
                }
                try
                {
                    // Only RiffParserException is caught here; any other exception leaves this
                    // handler.
                    m_Buffer = new SimpleStreamingSoundBuffer(m_SelectedFilePathAndName, 
                        m_MDXDevice);
                }
                catch (RiffParserException) 
                {
                    if (m_Buffer != null)
                    {
                        m_Buffer.Dispose();
                    }
                    return;
                }
            }

            // Integer division truncates, so a 50000-byte buffer shows "48 KB".
            lblBufSize.Text = String.Format("{0} KB", 
                m_Buffer.BufferLength / 1024);
            EnablePlayUI(true);
        }

        private void btnPlay_Click(object sender, System.EventArgs e)
        {
            // File and buffer choices are locked while a buffer may be playing; Stop unlocks them.
            EnableFileSelectUI(false);
            EnableBufferUI(false);

            try
            {
                m_Buffer.Play();
            }
            catch (OutOfMemoryException) 
            {
                // On out-of-memory the buffer is released and the controls return to the state
                // after a file was chosen.
                m_Buffer.Dispose();
                EnablePlayUI(false);
                EnableBufferUI(true);
                EnableFileSelectUI(true);
            }
        }

        private void btnPause_Click(object sender, System.EventArgs e)
        {
            // Pause does not unlock file or buffer selection; only Stop does.
            m_Buffer.Pause();
        }

        private void btnStop_Click(object sender, System.EventArgs e)
        {
            m_Buffer.Stop();
            EnableBufferUI(true);
            EnableFileSelectUI(true);
        }

        private void EnableFileSelectUI(bool enable)
        {
            btnOpenFile.Enabled= enable;
        }

        private void EnableBufferUI(bool enable)
        {
            btnCreateBuf.Enabled = enable;
        }

        private void EnablePlayUI(bool enable)
        {
            // The three play controls are always toggled together.
            btnPlay.Enabled = enable;
            btnPause.Enabled = enable;
            btnStop.Enabled = enable;
        }

    }
}
