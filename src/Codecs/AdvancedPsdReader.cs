using System;

namespace Dalrivex.GraphicsMill.Codecs
{
    /// <summary>
    /// Represents an Advanced PSD reader.
    /// </summary>
    public sealed partial class AdvancedPsdReader : FormatReader, IMetadataReadSupport
    {
        private FormatReaderProxy m_pProxy;

        /// <summary>
        /// Exif and IPTC are loaded on first read; the flags are reset on each open.
        /// </summary>
        private bool m_bExifLoaded;
        private ExifDictionary m_pExif;

        private bool m_bIptcLoaded;
        private IptcDictionary m_pIptc;

        private int m_intWidth;
        private int m_intHeight;

        /// <summary>
        /// Priority reported to the codec framework when several readers can handle a file.
        /// </summary>
        public sealed override int CodecPriority
        {
            get
            {
                return 1;
            }
        }

        public sealed override ExifDictionary Exif
        {
            get
            {
                ExifDictionary returnValue = null;

                Lock();

                try
                {
                    returnValue = _Exif;
                }
                finally
                {
                    Unlock();
                }

                return returnValue;
            }
        }

        public sealed override IptcDictionary Iptc
        {
            get 
            {
                IptcDictionary returnValue = null;

                Lock();

                try
                {
                    returnValue = _Iptc;
                }
                finally
                {
                    Unlock();
                }

                return returnValue;
            }
        }

        /// <summary>
        /// This reader exposes no XMP or Adobe resource data; both always return null.
        /// </summary>
        public sealed override string Xmp
        {
            get
            {
                return null;
            }
        }

        public sealed override AdobeResourceDictionary AdobeResources
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// The clone is a fresh, unopened reader; no state of this instance is copied.
        /// </summary>
        public sealed override object Clone()
        {
            return new AdvancedPsdReader();
        }


        /// <summary>
        /// Gets the width of the image in pixels.
        /// </summary>
        public int Width
        {
            get 
            {
                int result;

                Lock();

                try
                {
                    result = _Width;
                }
                finally
                {
                    Unlock();
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the height of the image in pixels.
        /// </summary>
        public int Height
        {
            get 
            {
                int result;

                Lock();

                try
                {
                    result = _Height;
                }
                finally
                {
                    Unlock();
                }

                return result;
            }
        }

        /// <summary>
        /// Gets an Exif info of the image. 
        /// Returns null if there is no Exif info in the image.
        /// </summary>
        internal ExifDictionary _Exif
        {
            get
            {
                // Loaded only on first access; a null result means the image has no Exif data and
                // is kept as loaded.
                if (!m_bExifLoaded)
                    LoadExif();

                return m_pExif;
            }

            set
            {
                m_bExifLoaded = true;
                m_pExif = value;
            }
        }

        /// <summary>
        /// Gets an Iptc info of the image. 
        /// Returns null if there is no Iptc info in the image.
        /// </summary>
        internal IptcDictionary _Iptc
        {
            get
            {
                // Same lazy load for IPTC; null means none present.
                if (!m_bIptcLoaded)
                    LoadIptc();

                return m_pIptc;
            }

            set
            {
                m_bIptcLoaded = true;
                m_pIptc = value;
            }
        }

        /// <summary>
        /// Gets the width of the image in pixels.
        /// </summary>
        internal int _Width
        {
            // Set during OnOpen and reset to 0 on close; read without loading.
            get { return m_intWidth; }
        }

        /// <summary>
        /// Gets the height of the image in pixels.
        /// </summary>
        internal int _Height
        {
            get { return m_intHeight; }
        }

        protected internal sealed override void OnOpen()
        {
            // The base open must run first so the stream is ready; frame count, width and height
            // are then read eagerly.
            base.OnOpen();
            LoadFrameCount();
            LoadWidth();
            LoadHeight();

            // Clearing the flags makes metadata reload from the newly opened file rather than
            // reuse the previous one.
            m_bExifLoaded = false;
            m_bIptcLoaded = false;
        }

        protected internal sealed override void OnClose()
        {
            // Metadata is cleared through the setters, which mark it loaded, so reading after
            // close returns null instead of touching a closed file.
            m_intWidth = 0;
            m_intHeight = 0;
            _Exif = null;
            _Iptc = null;

            // The base close runs last, after this reader's state is cleared.
            base.OnClose();
        }

        public void DisposeReader()
        {
            GC.SuppressFinalize(this);
            Dispose(false);
        }
    }
}
