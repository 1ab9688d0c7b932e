/*
 * Checks RiffParser against files that TestFiles builds in memory and writes to temporary paths.
 * It must reject a file that isn't RIFF, a wrong form type, a chunk longer than the file, a stray
 * partial header and a missing chunk, and it must find a chunk after a padded one and read it in
 * pieces to exactly its end.
 */
namespace GalroRel.MdxDirectSound.Tests
{
    using System.IO;
    using System.Linq;
    using GalroRel.Riff;
    using Xunit;
    public class RiffParserTests
    {
        [Fact]
        public void ThrowsForNotRiffOtherFormCutShortOrMissingChunk()
        {
            byte[] data = TestFiles.Chunk("data", new byte[10]);
            string notRiff = typeof(RiffParserTests).Assembly.Location;
            // The last file ends in four stray bytes, which the parser takes as an id with no room
            // left for a size, so it throws.
            foreach (string file in new string[] { notRiff, TestFiles.Riff("AVI ", data), 
                TestFiles.Riff("WAVE", data.Take(12).ToArray()), TestFiles.Riff("WAVE", data, new byte[4]) })
            {
                Assert.Throws<RiffParserException>(() => new RiffParser(file, "WAVE"));
            }
            RiffParser parser = new RiffParser(TestFiles.Riff("WAVE", data), "WAVE");
            Assert.Throws<RiffParserException>(() => parser.OpenChunk("fmt "));
        }

        [Fact]
        public void SkipsPadByteAndReadsDataInPiecesToItsEnd()
        {
            byte[] data = TestFiles.Data(1001);
            // LIST holds 3 bytes and so has a pad byte, so data is found only if that pad is
            // skipped; its 1001 bytes come back as fifteen 64-byte pieces, one of 41 and then 0,
            // with no pad byte included.
            RiffParser parser = new RiffParser(TestFiles.Riff("WAVE", TestFiles.Chunk("LIST", new byte[3]), 
                TestFiles.Chunk("data", data), TestFiles.Chunk("next", new byte[2])), "WAVE");
            Assert.Equal(data.Length, parser.OpenChunk("data"));
            MemoryStream read = new MemoryStream();
            byte[] piece = new byte[64];
            for (int count = parser.Read(piece, 0, 64); count > 0; count = parser.Read(piece, 0, 64))
            {
                read.Write(piece, 0, count);
            }
            Assert.Equal(data, read.ToArray());
        }
    }
}
