namespace GalroRel.Riff
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    /// <summary>
    /// RiffParser checks a RIFF file's header and form type, finds its chunks, and reads one 
    /// chunk at a time in pieces, without loading the whole file.
    /// </summary>
    public class RiffParser : IDisposable
    {
        FileStream m_Stream = null;
        BinaryReader m_Reader = null;
        Dictionary<string, long> m_Chunks = new Dictionary<string, long>();  // Id to header offset.
        int m_Remaining = 0;                    // Bytes of the open chunk not read yet.

        public RiffParser(string fileName, string formType)
        {
            m_Stream = File.OpenRead(fileName);
            m_Reader = new BinaryReader(m_Stream);
            byte[] header = m_Reader.ReadBytes(12);     // "RIFF", its size, the form type.
            if (header.Length < 12 || Encoding.ASCII.GetString(header, 0, 4) != "RIFF" 
                || Encoding.ASCII.GetString(header, 8, 4) != formType)
            {
                throw new RiffParserException(fileName + " is not a RIFF " + formType + " file.");
            }
            while (m_Stream.Position < m_Stream.Length)
            {
                long offset = m_Stream.Position;
                string id = Encoding.ASCII.GetString(m_Reader.ReadBytes(4));
                long end = offset + 8;          // End of the chunk's data.
                if (end <= m_Stream.Length)
                {
                    end += m_Reader.ReadUInt32();
                }
                if (end > m_Stream.Length)
                {
                    throw new RiffParserException("Chunk " + id + " is cut short by the file's end.");
                }
                if (!m_Chunks.ContainsKey(id))
                {
                    m_Chunks.Add(id, offset);
                }
                m_Stream.Position = end + (end - offset) % 2;   // Skips the pad byte of an odd size.
            }
        }

        /// <summary>
        /// Goes to the start of chunk id's data, from where Read goes on; returns its size.
        /// </summary>
        public int OpenChunk(string id)
        {
            if (!m_Chunks.ContainsKey(id))
            {
                throw new RiffParserException("The file has no " + id + " chunk.");
            }
            m_Stream.Position = m_Chunks[id] + 4;
            m_Remaining = m_Reader.ReadInt32();
            return m_Remaining;
        }

        /// <summary>The whole data of chunk id.</summary>
        public byte[] ReadChunk(string id)
        {
            byte[] data = new byte[OpenChunk(id)];
            Read(data, 0, data.Length);
            return data;
        }

        /// <summary>
        /// Reads up to count bytes of the open chunk, never past its end; returns how many.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            int read = m_Stream.Read(buffer, offset, Math.Min(count, m_Remaining));
            m_Remaining -= read;
            return read;
        }

        public void Dispose()
        {
            m_Stream.Close();
        }
    }
}
