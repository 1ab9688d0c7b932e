namespace GalroRel.MdxDirectSound
{
    using System;
    using System.Threading;
    using Microsoft.DirectX.DirectSound;
    using GalroRel.Riff;
    /// <summary>
    /// SimpleStreamingSoundBuffer plays a wave file through a looping buffer of a fixed size,
    /// refilling what the play cursor has passed with the next bytes of the file.
    /// </summary>
    public class SimpleStreamingSoundBuffer : MdxSoundBuffer
    {
        const int c_BufferBytes = 64 * 1024;    // Buffer size, rounded down to whole blocks.
        const int c_RefillPeriod = 50;          // Milliseconds between looks at the play cursor.
        RiffParser m_Parser = null;             // Wave file, read bit by bit.
        Timer m_Timer = null;                   // Refills while the buffer lives.
        byte m_Silence = 0;                     // Byte that fills the buffer after the data.
        int m_DataLength = 0;                   // Bytes in the data chunk.
        int m_Played = 0;                       // Bytes the play cursor has passed since Stop.
        int m_LastPlayPosition = 0;             // Play cursor at the last refill.

        /// <summary>
        /// A file that isn't a RIFF WAVE with "fmt " and "data" chunks gives RiffParserException.
        /// </summary>
        public SimpleStreamingSoundBuffer(string fileName, Device device)
        {
            m_Parser = new RiffParser(fileName, "WAVE");
            byte[] fmt = m_Parser.ReadChunk("fmt ");
            WaveFormat format = new WaveFormat();
            format.FormatTag = (WaveFormatTag)BitConverter.ToInt16(fmt, 0);
            format.Channels = BitConverter.ToInt16(fmt, 2);
            format.SamplesPerSecond = BitConverter.ToInt32(fmt, 4);
            format.AverageBytesPerSecond = BitConverter.ToInt32(fmt, 8);
            format.BlockAlign = BitConverter.ToInt16(fmt, 12);
            format.BitsPerSample = BitConverter.ToInt16(fmt, 14);
            // 8-bit samples are unsigned, so their silence is the middle value.
            m_Silence = (byte)(format.BitsPerSample == 8 ? 128 : 0);

            BufferDescription desc = new BufferDescription(format);
            desc.BufferBytes = c_BufferBytes - c_BufferBytes % format.BlockAlign;
            desc.GlobalFocus = true;
            m_SecondaryBuffer = new SecondaryBuffer(desc, device);
            m_PlayFlags = BufferPlayFlags.Looping;
            Stop();
            m_Timer = new Timer(Refill, null, c_RefillPeriod, c_RefillPeriod);
        }

        /// <summary>Stops and rewinds to the start of the data, filling the buffer from there.</summary>
        public override void Stop()
        {
            lock (this)
            {
                base.Stop();
                m_DataLength = m_Parser.OpenChunk("data");
                Fill(0, BufferLength);
                m_Played = 0;
                m_LastPlayPosition = 0;
            }
        }

        protected override void Dispose(bool disposing)
        {
            lock (this)
            {
                m_Timer.Dispose();
                m_Timer = null;
                m_Parser.Dispose();
                base.Dispose(disposing);
            }
        }

        /// <summary>Refills what the cursor has passed; stops once the data has been played.</summary>
        void Refill(object state)
        {
            lock (this)
            {
                if (m_Timer == null)
                {
                    return;     // Disposed while this call waited for the lock.
                }
                int play = m_SecondaryBuffer.PlayPosition;
                if (play < m_LastPlayPosition)
                {
                    Fill(m_LastPlayPosition, BufferLength - m_LastPlayPosition);
                    Fill(0, play);
                }
                else
                {
                    Fill(m_LastPlayPosition, play - m_LastPlayPosition);
                }
                m_Played += (play - m_LastPlayPosition + BufferLength) % BufferLength;
                m_LastPlayPosition = play;
                if (m_Played >= m_DataLength)
                {
                    Stop();
                }
            }
        }

        /// <summary>Writes the next bytes of the data at offset, silence after its end.</summary>
        void Fill(int offset, int count)
        {
            byte[] bytes = new byte[count];
            for (int read = m_Parser.Read(bytes, 0, count); read < count; read++)
            {
                bytes[read] = m_Silence;
            }
            m_SecondaryBuffer.Write(offset, bytes, LockFlag.None);
        }
    }
}
