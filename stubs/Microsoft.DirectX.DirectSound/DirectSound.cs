// Stand-in for Managed DirectX's DirectSound, a Windows-only device API: the called members only.
// Its sound card is the file named by DIRECTSOUND_OUT: a playing buffer's cursor moves in real
// time, appending the bytes it passes to that file whenever the buffer is called.
namespace Microsoft.DirectX.DirectSound
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Windows.Forms;
    using NAudio.Wave;

    public enum CooperativeLevel
    {
        Priority = 2
    }

    public enum WaveFormatTag : short
    {
        Pcm = 1
    }

    public enum BufferPlayFlags
    {
        Default = 0,
        Looping = 1
    }

    public enum LockFlag
    {
        None = 0
    }

    public struct WaveFormat
    {
        public WaveFormatTag FormatTag;
        public short Channels;
        public int SamplesPerSecond;
        public int AverageBytesPerSecond;
        public short BlockAlign;
        public short BitsPerSample;
    }

    public struct BufferCaps
    {
        public int BufferBytes;
    }

    public class BufferDescription
    {
        public bool GlobalFocus = false;
        public int BufferBytes = 0;
        public WaveFormat Format;

        public BufferDescription()
        {
        }

        public BufferDescription(WaveFormat wfx)
        {
            Format = wfx;
        }
    }

    public class Device : IDisposable
    {
        string m_OutputFile = null;

        /// <summary>Throws, as with no sound device, when the file can't be created.</summary>
        public Device()
        {
            m_OutputFile = Environment.GetEnvironmentVariable("DIRECTSOUND_OUT");
            File.Create(m_OutputFile).Close();
        }

        /// <summary>
        /// This does nothing in the stub, whereas DirectSound's method sets how the device shares
        /// the sound card with other applications.
        /// </summary>
        public void SetCooperativeLevel(Control owner, CooperativeLevel level)
        {
        }

        internal void Output(byte[] data, int offset, int count)
        {
            using (FileStream stream = new FileStream(m_OutputFile, FileMode.Append))
            {
                stream.Write(data, offset, count);
            }
        }

        public void Dispose()
        {
        }
    }

    public class SecondaryBuffer : IDisposable
    {
        Device m_Device = null;
        byte[] m_Data = null;
        int m_BytesPerSecond = 0;
        int m_Position = 0;                         // Play cursor.
        bool m_Playing = false;
        bool m_Looping = false;
        Stopwatch m_Clock = null;                   // Time since Play.
        long m_Played = 0;                          // Bytes played since Play.

        /// <summary>
        /// desc is unused here, so flags such as GlobalFocus have no effect; DirectSound applies
        /// them to the new buffer.
        /// </summary>
        public SecondaryBuffer(string fileName, BufferDescription desc, Device parent)
        {
            m_Device = parent;
            try
            {
                using (WaveFileReader reader = new WaveFileReader(fileName))
                {
                    m_BytesPerSecond = reader.WaveFormat.AverageBytesPerSecond;
                    m_Data = new byte[reader.Length];
                    reader.Read(m_Data, 0, m_Data.Length);
                }
            }
            catch (Exception e) when (e is FormatException || e is EndOfStreamException)
            {
                // The real API reports a file that isn't a wave as an invalid parameter.
                throw new ArgumentException(e.Message, "fileName", e);
            }
        }

        public SecondaryBuffer(BufferDescription desc, Device parent)
        {
            m_Device = parent;
            m_BytesPerSecond = desc.Format.AverageBytesPerSecond;
            m_Data = new byte[desc.BufferBytes];
        }

        public BufferCaps Caps
        {
            get
            {
                BufferCaps caps = new BufferCaps();
                caps.BufferBytes = m_Data.Length;
                return caps;
            }
        }

        public int PlayPosition
        {
            get
            {
                lock (this)
                {
                    Update();
                    return m_Position;
                }
            }
        }

        public void Play(int priority, BufferPlayFlags flags)
        {
            lock (this)
            {
                Update();
                if (!m_Playing)
                {
                    m_Clock = Stopwatch.StartNew();
                    m_Played = 0;
                }
                m_Playing = true;
                m_Looping = (flags == BufferPlayFlags.Looping);
            }
        }

        public void Stop()
        {
            lock (this)
            {
                Update();
                m_Playing = false;
            }
        }

        public void SetCurrentPosition(int newPosition)
        {
            lock (this)
            {
                Update();
                m_Position = newPosition;
            }
        }

        public void Write(int bufferStartingLocation, Array data, LockFlag flag)
        {
            lock (this)
            {
                Update();
                System.Buffer.BlockCopy(data, 0, m_Data, bufferStartingLocation, 
                    System.Buffer.ByteLength(data));
            }
        }

        /// <summary>
        /// Dispose here only stops the buffer, while DirectSound's Dispose also releases the
        /// buffer's memory.
        /// </summary>
        public void Dispose()
        {
            Stop();
        }

        /// <summary>Plays the bytes due since Play; not looping, it stops at the end back at 0.</summary>
        void Update()
        {
            if (!m_Playing)
            {
                return;
            }
            long due = (long)(m_Clock.Elapsed.TotalSeconds * m_BytesPerSecond);
            long count = due - m_Played;
            m_Played = due;
            while (m_Playing && count > 0)
            {
                int length = (int)Math.Min(count, m_Data.Length - m_Position);
                m_Device.Output(m_Data, m_Position, length);
                m_Position += length;
                count -= length;
                if (m_Position == m_Data.Length)
                {
                    m_Position = 0;
                    m_Playing = m_Looping;
                }
            }
        }
    }
}
