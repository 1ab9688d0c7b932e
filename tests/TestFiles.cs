namespace GalroRel.MdxDirectSound.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    /// <summary>Makes the files that the tests read.</summary>
    static class TestFiles
    {
        public static string Riff(string form, params byte[][] chunks)
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, Chunk("RIFF", 
                Encoding.ASCII.GetBytes(form).Concat(chunks.SelectMany(chunk => chunk)).ToArray()));
            return path;
        }

        /// <summary>A chunk with its header, padded to an even length.</summary>
        public static byte[] Chunk(string id, byte[] data)
        {
            return Encoding.ASCII.GetBytes(id).Concat(BitConverter.GetBytes(data.Length))
                .Concat(data).Concat(new byte[data.Length % 2]).ToArray();
        }

        /// <summary>A PCM wave, 44.1 kHz 16-bit stereo: 176,400 bytes a second.</summary>
        public static string Wave(byte[] data)
        {
            byte[] format = { 1, 0, 2, 0, 0x44, 0xAC, 0, 0, 0x10, 0xB1, 2, 0, 4, 0, 16, 0 };
            return Riff("WAVE", Chunk("fmt ", format), Chunk("data", data));
        }

        /// <summary>Bytes that differ from place to place, so a skip or a repeat shows.</summary>
        public static byte[] Data(int length)
        {
            byte[] data = new byte[length];
            new Random(length).NextBytes(data);
            return data;
        }
    }
}
