namespace GalroRel.MdxDirectSound
{
    using System;
    using Microsoft.DirectX.DirectSound;
    /// <summary>
    /// MdxSoundBuffer is the base of the sound buffers: it owns one DirectSound buffer and 
    /// releases it once, however often Dispose is called.
    /// </summary>
    public abstract class MdxSoundBuffer : IDisposable
    {
        protected SecondaryBuffer m_SecondaryBuffer = null;
        protected BufferPlayFlags m_PlayFlags = BufferPlayFlags.Default;   // Once, or round a ring.
        bool m_Disposed = false;

        /// <summary>The bytes in the DirectSound buffer.</summary>
        public int BufferLength
        {
            get
            {
                return m_SecondaryBuffer.Caps.BufferBytes;
            }
        }

        public void Play()
        {
            m_SecondaryBuffer.Play(0, m_PlayFlags);
        }

        /// <summary>Stops and keeps the place, so Play goes on from there.</summary>
        public void Pause()
        {
            m_SecondaryBuffer.Stop();
        }

        /// <summary>Stops and rewinds to the start.</summary>
        public virtual void Stop()
        {
            m_SecondaryBuffer.Stop();
            m_SecondaryBuffer.SetCurrentPosition(0);
        }

        public void Dispose()
        {
            if (!m_Disposed)
            {
                m_Disposed = true;
                Dispose(true);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            m_SecondaryBuffer.Dispose();
        }
    }
}
