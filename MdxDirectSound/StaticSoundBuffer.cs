namespace GalroRel.MdxDirectSound
{
    using Microsoft.DirectX.DirectSound;
    /// <summary>
    /// StaticSoundBuffer holds a whole wave file in one DirectSound buffer and plays it once.
    /// </summary>
    public class StaticSoundBuffer : MdxSoundBuffer
    {
        /// <summary>A file that isn't a wave gives DirectSound's ArgumentException.</summary>
        public StaticSoundBuffer(string fileName, BufferDescription desc, Device device)
        {
            m_SecondaryBuffer = new SecondaryBuffer(fileName, desc, device);
        }
    }
}
