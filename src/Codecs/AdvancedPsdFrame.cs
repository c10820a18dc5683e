using System;

namespace Dalrivex.GraphicsMill.Codecs
{
    /// <summary>
    /// Represents a base class for any Advanced PSD frame.
    /// </summary>
    public class AdvancedPsdFrame : Frame
    {
        /// <summary>
        /// True when the reader could not classify the layer; Type then reports Unknown instead of
        /// Raster.
        /// </summary>
        private protected bool m_bIsFrameUnknown;
        /// <summary>
        /// The frame's lazily loaded visibility, and its link to the reader it came from.
        /// </summary>
        private protected bool m_bVisible;
        private protected bool m_bVisibleLoaded;
        private protected FrameProxy m_pProxy;

        /// <summary>
        /// Initializes an instance of AdvancedPsdFrame class.
        /// </summary>
        internal AdvancedPsdFrame(FormatReader reader, int index, bool isFrameUnknown)
            : base(reader, index)
        {
            // If any step below throws, the finally block disposes the partly built frame before
            // the exception leaves the constructor.
            bool succeeded = false;
            try
            {
                m_bIsFrameUnknown = isFrameUnknown;
                // Makes sure the shared library module exists before the proxy is created.
                AdvancedPsdLibraryModule.GetInstance();
                m_pProxy = new FrameProxy(this);

                succeeded = true;
            }
            finally
            {
                if (!succeeded)
                    Dispose(false);
            }
        }

        /// <summary>
        /// Initializes an instance of AdvancedPsdFrame class.
        /// </summary>
		public AdvancedPsdFrame(Bitmap bitmap) : base(bitmap)
        {
            // Same guarded setup as the reader constructor, for a frame built from a bitmap; it is
            // never marked unknown.
            bool succeeded = false;
            try
            {
                m_bIsFrameUnknown = false;
                _Visible = true;
                AdvancedPsdLibraryModule.GetInstance();
                m_pProxy = new FrameProxy(this);

                succeeded = true;
            }
            finally
            {
                if (!succeeded)
                    Dispose(false);
            }
        }

        /// <summary>
        /// Initializes an instance of AdvancedPsdFrame class.
        /// </summary>
		public AdvancedPsdFrame()
        {
            // Same guarded setup for an empty frame, which is never marked unknown.
            bool succeeded = false;
            try
            {
                m_bIsFrameUnknown = false;
                _Visible = true;
                AdvancedPsdLibraryModule.GetInstance();
                m_pProxy = new FrameProxy(this);

                succeeded = true;
            }
            finally
            {
                if (!succeeded)
                    Dispose(false);
            }
        }

        /// <summary>
        /// Gets frame type of the AdvancedPSD frame.
        /// </summary>
        /// <remarks>
        /// For more info, please see PsdFrameType.
        /// </remarks>
        public virtual PsdFrameType Type
        {
            // Derived frame classes override this; a text frame always reports Text.
            get 
            {
                return (m_bIsFrameUnknown) ? PsdFrameType.Unknown : PsdFrameType.Raster;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the frame is displayed.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This property is true if the frame is displayed; false otherwise.
        /// </para>
        /// </remarks>
        public bool Visible
        {
            get
            {
                // Public accessors take the frame lock and delegate to the unlocked _Visible,
                // which may read from the file on first use.
                Lock();

                bool returnValue;

                try
                {
                    returnValue = _Visible;
                }
                finally
                {
                    Unlock();
                }

                return returnValue;
            }

            set
            {
                Lock();

                try
                {
                    _Visible = value;
                }
                finally
                {
                    Unlock();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the frame is displayed.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This property is true if the frame is displayed; false otherwise.
        /// </para>
        /// </remarks>
        internal bool _Visible
        {
            get
            {
                // On first read the reader fills the value through the setter, which sets the
                // loaded flag; later reads skip the file.
                if (!m_bVisibleLoaded)
                    ((AdvancedPsdReader)m_pProxy._FormatReader)._FrameLoadVisible(this);

                return m_bVisible;
            }

            set
            {
                // Setting the value marks it loaded, so a later get never overwrites a value set
                // by the caller with data from the file.
                m_bVisibleLoaded = true;
                m_bVisible = value;
            }
        }

        /// <summary>
        /// Frames of this codec are saved with PSD encoder options.
        /// </summary>
        protected internal override IEncoderOptions CreateEmptyEncoderOptions()
        {
            return new PsdEncoderOptions();
        }

        /// <summary>
        /// Same as DisposeModule: disposes without finalizer involvement.
        /// </summary>
        public void DisposeFrame()
        {
            GC.SuppressFinalize(this);
            Dispose(false);
        }
    }
}
