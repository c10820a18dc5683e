using System;
using System.Threading;

namespace Dalrivex.GraphicsMill.Codecs
{
    /// <summary>
    /// Base class of a frame: one loaded from a reader's file, or one built in code.
    /// </summary>
    public abstract class Frame : IDisposable
    {
        private readonly object m_objSync = new object();
        private FormatReader m_pReader;
        private int m_intIndex;
        private Bitmap m_pBitmap;

        /// <summary>
        /// A frame of the reader's open file, at the index.
        /// </summary>
        protected Frame(FormatReader reader, int index)
        {
            m_pReader = reader;
            m_intIndex = index;
        }

        protected Frame(Bitmap bitmap)
        {
            m_pBitmap = bitmap;
        }

        protected Frame()
        {
        }

        /// <summary>
        /// Gets the reader the frame came from; null for a frame built in code.
        /// </summary>
        internal FormatReader _FormatReader
        {
            get { return m_pReader; }
        }

        internal int _Index
        {
            get { return m_intIndex; }
        }

        /// <summary>
        /// A frame of a reader takes the reader's lock, since its loads read the reader's one file.
        /// </summary>
        protected void Lock()
        {
            if (m_pReader != null)
                m_pReader.Lock();
            else
                Monitor.Enter(m_objSync);
        }

        protected void Unlock()
        {
            if (m_pReader != null)
                m_pReader.Unlock();
            else
                Monitor.Exit(m_objSync);
        }

        protected internal abstract IEncoderOptions CreateEmptyEncoderOptions();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Lets go of the frame's bitmap.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            m_pBitmap = null;
        }
    }

    /// <summary>
    /// A frame's link to the reader it came from.
    /// </summary>
    internal class FrameProxy
    {
        private Frame m_pFrame;

        internal FrameProxy(Frame frame)
        {
            m_pFrame = frame;
        }

        internal FormatReader _FormatReader
        {
            get { return m_pFrame._FormatReader; }
        }
    }
}
