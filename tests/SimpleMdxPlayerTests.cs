/*
 * Drives the SimpleMdxPlayer form through its buttons while the DirectSound stub appends every
 * byte it plays to a new temporary file named by DIRECTSOUND_OUT. Each test can then compare that
 * file with the wave data it generated. CreateBuffer sets the chosen file by reflection instead of
 * using the dialog, and Answer deals with modal windows through a WinForms timer. Timed checks use
 * ranges, because the stub's cursor moves by wall-clock time and the exact byte counts vary from
 * run to run.
 */
namespace GalroRel.MdxDirectSound.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;
    using Xunit;
    /// <summary>The player, clicked on a shown form whose device plays into a temporary file.</summary>
    public class SimpleMdxPlayerTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test writes to its own output file.
        /// </summary>
        string m_Played = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".raw");
        SimpleMdxPlayer m_Player = new SimpleMdxPlayer();

        public SimpleMdxPlayerTests()
        {
            // This has to come before Show, because the stub Device reads the variable and creates
            // the file in its constructor.
            Environment.SetEnvironmentVariable("DIRECTSOUND_OUT", m_Played);
            m_Player.Show();
        }

        public void Dispose()
        {
            m_Player.Close();
        }

        [Fact]
        public void StartCreatesDeviceWithOnlyOpenFileEnabled()
        {
            Assert.True(File.Exists(m_Played));
            // "10000" means only Open File is enabled; Enabled builds one digit per button, in the
            // order the buttons are named.
            Assert.Equal("10000", 
                Enabled("btnOpenFile", "btnCreateBuf", "btnPlay", "btnPause", "btnStop"));
        }

        [Fact]
        public void StartWithoutDeviceShowsMessageAndCloses()
        {
            // With no file name, the stub Device can't create its file and throws. The form must
            // report this in a message box and close, and no exception may reach
            // Application.ThreadException.
            Environment.SetEnvironmentVariable("DIRECTSOUND_OUT", null);
            SimpleMdxPlayer player = new SimpleMdxPlayer();
            string shown = null;
            Exception thrown = null;
            ThreadExceptionEventHandler crash = (sender, e) => thrown = e.Exception;
            Application.ThreadException += crash;
            Answer(player.Show, box => { shown = box.GetType().Name; box.Close(); });
            Application.ThreadException -= crash;
            Assert.Equal("MessageBoxForm", shown);
            Assert.True(player.IsDisposed);
            Assert.Null(thrown);
        }

        [Fact]
        public void OpenFilePicksWaveOrCancels()
        {
            string wave = TestFiles.Wave(TestFiles.Data(400));
            CreateBuffer(wave, false);
            foreach (string answer in new string[] { "Open", "Cancel" })
            {
                Answer(() => Click("btnOpenFile"), dialog =>
                {
                    Control[] controls = dialog.Controls.Cast<Control>().ToArray();
                    Assert.Contains(controls, control => control.Text == "Wave files(*.wav)");
                    controls.First(control => control is ComboBox && control.Text == "").Text = 
                        (answer == "Open" ? wave : "/");
                    ((Button)controls.First(control => control.Text == answer)).PerformClick();
                });
                // After Open and after Cancel alike, the label names the wave, Create Buffer is
                // enabled and Play is not, although a buffer was made before the loop.
                Assert.Equal(Path.GetFileName(wave), m_Player.Controls["lblSoundFile"].Text);
                Assert.Equal("10", Enabled("btnCreateBuf", "btnPlay"));
            }
        }

        [Fact]
        public void StaticBufferHoldsWholeWaveAndPlaysOncePausesAndStops()
        {
            byte[] data = TestFiles.Data(44100);
            CreateBuffer(TestFiles.Riff("AVI "), false);
            Assert.Equal("0", Enabled("btnPlay"));
            CreateBuffer(TestFiles.Wave(data), false);
            // 44,100 bytes show as "43 KB": 44100 / 1024 = 43.07, and the fraction is dropped.
            Assert.Equal("43 KB", m_Player.Controls["lblBufSize"].Text);
            PlayFor(100, "btnPause");
            // At 176,400 bytes a second, 100 ms is about 17,640 bytes, short of the 250 ms of
            // data.
            Assert.InRange(Played().Length, 1, data.Length - 1);
            // Play resumes after the Pause, and 400 ms outlasts what is left, so the data ends on
            // its own back at 0. The 100 ms run plays only a part before Stop.
            foreach (int milliseconds in new int[] { 400, 100, 400 })
            {
                PlayFor(milliseconds, "btnStop");
                Assert.Equal("111", Enabled("btnOpenFile", "btnCreateBuf", "btnPlay"));
            }
            // The data once, then a part of it from the start, then all of it again.
            int part = Played().Length - 2 * data.Length;
            Assert.InRange(part, 1, data.Length - 1);
            Assert.Equal(data.Concat(data.Take(part)).Concat(data), Played());
        }

        [Fact]
        public void StreamingBufferPlaysLongFileInOrderThenStops()
        {
            // This is more than four 64 KB rings, so the buffer has to be refilled several times;
            // it lasts about 1.5 s.
            byte[] data = TestFiles.Data(4 * 65536 + 1000);
            CreateBuffer(TestFiles.Wave(data), true);
            // 65,536 is a whole number of 4-byte blocks, so the buffer keeps its full size.
            Assert.Equal("64 KB", m_Player.Controls["lblBufSize"].Text);
            PlayFor(300, "btnPause");
            Click("btnPlay");
            // Resumed after Pause, the data must still come out exactly once and in order.
            int length = WaitForEnd(0, data);
            PlayFor(200, "btnStop");
            // part is what the 200 ms run played before Stop rewound, and the next Play must start
            // again from the data's first byte.
            int part = Played().Length - length;
            Click("btnPlay");
            WaitForEnd(length + part, data);
            Assert.Equal(data.Take(part), Played().Skip(length).Take(part));
        }

        [Fact]
        public void CloseReleasesBufferAlreadyDisposedByFailedCreateOfNotAWave()
        {
            string wave = TestFiles.Wave(TestFiles.Data(4 * 65536));
            CreateBuffer(wave, true);
            // Creating a buffer from a RIFF that isn't a WAVE must fail and leave Play disabled,
            // and a later create and Close must still work.
            CreateBuffer(TestFiles.Riff("AVI "), true);
            Assert.Equal("0", Enabled("btnPlay"));
            CreateBuffer(wave, true);
            Click("btnPlay");
            // While a streaming buffer lives, its timer calls the stub every 50 ms, which writes
            // output. The file must stop growing after Close.
            m_Player.Close();
            int length = Played().Length;
            Thread.Sleep(300);
            Assert.Equal(length, Played().Length);
        }

        /// <summary>Waits until the device stops; from start it played the data, then silence.</summary>
        int WaitForEnd(int start, byte[] data)
        {
            // Looks every 300 ms, at most 30 times (9 s), until the length is the same at two
            // looks in a row, meaning the stub has stopped playing.
            for (long i = 0, length = -1; i < 30 && length != new FileInfo(m_Played).Length; i++)
            {
                length = new FileInfo(m_Played).Length;
                Thread.Sleep(300);
            }
            byte[] played = Played();
            Assert.Equal(data, played.Skip(start).Take(data.Length));
            // Stop comes only after the refill that first counts all the data as played, so at
            // most one 64 KB ring of silence follows the data.
            Assert.InRange(played.Length - start - data.Length, 0, 65536);
            // Silence is 0 because the test wave is 16-bit; 8-bit silence would be 128.
            Assert.All(played.Skip(start + data.Length), sample => Assert.Equal(0, sample));
            return played.Length;
        }

        /// <summary>Picks fileName as the Open File dialog would, then clicks Create Buffer.</summary>
        void CreateBuffer(string fileName, bool streaming)
        {
            // The private field is set directly, so no dialog opens; the name has to match the
            // form's field.
            typeof(SimpleMdxPlayer).GetField("m_SelectedFilePathAndName", 
                BindingFlags.NonPublic | BindingFlags.Instance).SetValue(m_Player, fileName);
            m_Player.Controls["btnCreateBuf"].Enabled = true;
            ((RadioButton)m_Player.Controls[streaming ? "rdoBtnStreaming" : "rdoBtnStatic"]).Checked = true;
            Click("btnCreateBuf");
        }

        /// <summary>Runs act, handing the modal form that it opens to answer.</summary>
        static void Answer(Action act, Action<Form> answer)
        {
            // The timer ticks through the message loop that the modal form runs. answer therefore
            // gets the newest open form, the one that act opened, and act returns only once answer
            // has closed it.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
            {
                timer.Tick += delegate
                {
                    timer.Stop();
                    answer(Application.OpenForms[Application.OpenForms.Count - 1]);
                };
                timer.Start();
                act();
            }
        }

        void PlayFor(int milliseconds, string then)
        {
            Click("btnPlay");
            Thread.Sleep(milliseconds);
            Click(then);
        }

        void Click(string button)
        {
            ((Button)m_Player.Controls[button]).PerformClick();
        }

        /// <summary>1 for each button that is enabled, 0 for each that is not.</summary>
        string Enabled(params string[] buttons)
        {
            return String.Concat(buttons.Select(button => m_Player.Controls[button].Enabled ? 1 : 0));
        }

        byte[] Played()
        {
            return File.ReadAllBytes(m_Played);
        }
    }
}
