using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Dalrivex.GraphicsMill.Codecs
{
    /// <summary>
    /// Base class of the readers of image files: opens a file, gives its frames and metadata.
    /// </summary>
    public abstract class FormatReader : ICloneable, IDisposable
    {
        private readonly object m_objSync = new object();
        private string m_pFileName;
        private Stream m_pStream;
        private int m_intFrameCount;

        /// <summary>
        /// Gets the priority of this codec when several readers can handle a file.
        /// </summary>
        public abstract int CodecPriority { get; }

        public abstract ExifDictionary Exif { get; }

        public abstract IptcDictionary Iptc { get; }

        public abstract string Xmp { get; }

        public abstract AdobeResourceDictionary AdobeResources { get; }

        public abstract object Clone();

        /// <summary>
        /// Opens the file; a file the reader refuses is closed again before the exception leaves.
        /// </summary>
        public void Open(string fileName)
        {
            Lock();

            try
            {
                _Close();
                m_pFileName = fileName;

                bool succeeded = false;
                try
                {
                    OnOpen();
                    succeeded = true;
                }
                finally
                {
                    if (!succeeded)
                        _Close();
                }
            }
            finally
            {
                Unlock();
            }
        }

        public void Close()
        {
            Lock();

            try
            {
                _Close();
            }
            finally
            {
                Unlock();
            }
        }

        /// <summary>
        /// Gets the number of frames in the open file; 0 when no file is open.
        /// </summary>
        public int FrameCount
        {
            get
            {
                int result;

                Lock();

                try
                {
                    result = _FrameCount;
                }
                finally
                {
                    Unlock();
                }

                return result;
            }
        }

        /// <summary>
        /// Loads the frame at the index, which must be from 0 to FrameCount - 1.
        /// </summary>
        public Frame LoadFrame(int index)
        {
            Frame result;

            Lock();

            try
            {
                if (index < 0 || index >= _FrameCount)
                    throw new ArgumentOutOfRangeException("index", index, "The frame index must be from 0 to FrameCount - 1.");

                result = OnLoadFrame(index);
            }
            finally
            {
                Unlock();
            }

            return result;
        }

        internal int _FrameCount
        {
            get { return m_intFrameCount; }
            set { m_intFrameCount = value; }
        }

        /// <summary>
        /// Gets the stream of the open file, or null.
        /// </summary>
        internal Stream _Stream
        {
            get { return m_pStream; }
        }

        private void _Close()
        {
            if (m_pStream != null)
                OnClose();
        }

        /// <summary>
        /// Readies the file's stream; readers override this to read the file's header after it.
        /// </summary>
        protected internal virtual void OnOpen()
        {
            m_pStream = File.OpenRead(m_pFileName);
        }

        /// <summary>
        /// Releases the file's stream and clears the frame count.
        /// </summary>
        protected internal virtual void OnClose()
        {
            m_pStream.Dispose();
            m_pStream = null;
            m_intFrameCount = 0;
        }

        /// <summary>
        /// Creates the frame at a valid index of the open file.
        /// </summary>
        protected internal abstract Frame OnLoadFrame(int index);

        /// <summary>
        /// Serialises the use of this reader and of the frames loaded from it.
        /// </summary>
        protected internal void Lock()
        {
            Monitor.Enter(m_objSync);
        }

        protected internal void Unlock()
        {
            Monitor.Exit(m_objSync);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes the file, if one is open.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            Close();
        }
    }

    /// <summary>
    /// A reader's access to the bytes of its open file; numbers are read big-endian.
    /// </summary>
    internal class FormatReaderProxy
    {
        private FormatReader m_pReader;

        internal FormatReaderProxy(FormatReader reader)
        {
            m_pReader = reader;
        }

        internal long Position
        {
            get { return m_pReader._Stream.Position; }
            set { m_pReader._Stream.Position = value; }
        }

        /// <summary>
        /// Reads the bytes; a file that ends before them throws EndOfStreamException.
        /// </summary>
        internal byte[] ReadBytes(int count)
        {
            byte[] result = new byte[count];
            m_pReader._Stream.ReadExactly(result);

            return result;
        }

        internal int ReadUInt16()
        {
            return BinaryPrimitives.ReadUInt16BigEndian(ReadBytes(2));
        }

        internal int ReadInt32()
        {
            return BinaryPrimitives.ReadInt32BigEndian(ReadBytes(4));
        }

        internal double ReadDouble()
        {
            return BinaryPrimitives.ReadDoubleBigEndian(ReadBytes(8));
        }
    }

    /// <summary>
    /// Implemented by readers that give an image's metadata.
    /// </summary>
    public interface IMetadataReadSupport
    {
        ExifDictionary Exif { get; }

        IptcDictionary Iptc { get; }

        string Xmp { get; }

        AdobeResourceDictionary AdobeResources { get; }
    }

    /// <summary>
    /// Exif entries by tag.
    /// </summary>
    public class ExifDictionary : Dictionary<int, object>
    {
    }

    /// <summary>
    /// IPTC datasets of record 2 by dataset number.
    /// </summary>
    public class IptcDictionary : Dictionary<int, object>
    {
    }

    /// <summary>
    /// Adobe image resources by resource ID.
    /// </summary>
    public class AdobeResourceDictionary : Dictionary<int, object>
    {
    }

    /// <summary>
    /// Settings an encoder takes when it saves a frame.
    /// </summary>
    public interface IEncoderOptions
    {
    }

    /// <summary>
    /// Settings of the PSD encoder; it has none of its own yet.
    /// </summary>
    public class PsdEncoderOptions : IEncoderOptions
    {
    }
}
