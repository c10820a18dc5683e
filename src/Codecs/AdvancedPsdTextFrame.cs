/*
 * Models a PSD text layer whose text, text box, font, color, justification, indents and paragraph
 * spacing are each fetched lazily from the reader that produced the frame. Each public property
 * takes the frame lock and delegates to an internal underscore counterpart. That getter checks a
 * per-value loaded flag and, while the flag is false, calls the matching _FrameLoad method on the
 * AdvancedPsdReader reached through the proxy, then returns the cached field. Setters store the
 * value and mark it loaded, so the public constructors, by assigning defaults, stop those frames
 * from ever calling a reader for these values.
 */
using System;
using Dalrivex.GraphicsMill;
using Dalrivex.GraphicsMill.Drawing;
using Dalrivex.GraphicsMill.Transforms;

namespace Dalrivex.GraphicsMill.Codecs
{
    /// <summary>
    /// Represents an Advanced PSD text frame.
    /// </summary>
    public sealed class AdvancedPsdTextFrame : AdvancedPsdFrame
    {
        /// <summary>
        /// Each value below is paired with a flag. False means the value has been neither fetched
        /// from the reader nor assigned, so the first read of the matching underscore property
        /// triggers a load.
        /// </summary>
        private bool m_bTextLoaded;
        private string m_pText;

        private bool m_bFontLoaded;
        private Font m_pFont;

        /// <summary>
        /// Color and Font are reference types, but their loaded flags, not a null check, decide
        /// whether the reader is consulted.
        /// </summary>
        private bool m_bColorLoaded;
        private Color m_pColor;

        private bool m_bJustificationLoaded;
        private PsdTextJustification m_enJustification;

        private bool m_bFirstLineIndentLoaded;
        private int m_intFirstLineIndent;

        private bool m_bLeftIndentLoaded;
        private int m_intLeftIndent;

        private bool m_bRightIndentLoaded;
        private int m_intRightIndent;

        private bool m_bSpaceBeforeParagraphLoaded;
        private int m_intSpaceBeforeParagraph;

        private bool m_bSpaceAfterParagraphLoaded;
        private int m_intSpaceAfterParagraph;

        /// <summary>
        /// Loaded flag and value of the text box.
        /// </summary>
        private bool m_bTextBoxLoaded;
        /// <summary>
        /// RectangleF is a struct, so until a load or an assignment this field holds the all-zero
        /// rectangle.
        /// </summary>
        private System.Drawing.RectangleF m_objTextBox;

        /// <summary>
        /// Used for frames read from a file. Every loaded flag stays false, so each value comes
        /// from the reader on first access. Passing false to the base marks the layer as
        /// classified, and Type is overridden here in any case.
        /// </summary>
        internal AdvancedPsdTextFrame(FormatReader reader, int index)
            : base(reader, index, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the AdvancedPsdTextFrame class.
        /// </summary>
        public AdvancedPsdTextFrame(Bitmap bitmap)
            : base(bitmap)
        {
            // If any default assignment throws, succeeded stays false and the finally block calls
            // DisposeFrame before the exception propagates.
            bool succeeded = false;
            try
            {
                // Defaults go through the underscore setters, which set each loaded flag, so no
                // getter on this frame tries to reach a reader for these values.
                _Color = RgbColor.Black;
                _Font = new Font();
                _Text = "";
                _TextBox = new System.Drawing.RectangleF();
                _Justification = PsdTextJustification.Left;
                // The chained assignment gives 0 to _RightIndent, then assigns the same 0 to
                // _LeftIndent and to _FirstLineIndent, and each setter marks its value loaded.
                _FirstLineIndent = _LeftIndent = _RightIndent = 0;
                _SpaceBeforeParagraph = _SpaceAfterParagraph = 0;

                succeeded = true;
            }
            finally
            {
                // DisposeFrame suppresses finalization and runs Dispose(false), the same cleanup
                // the base constructors use when they fail.
                if (!succeeded)
                    DisposeFrame();
            }
        }

        /// <summary>
        /// Initializes a new instance of the AdvancedPsdTextFrame class.
        /// </summary>
        public AdvancedPsdTextFrame()
        {
            // Same defaults as the bitmap constructor.
            bool succeeded = false;
            // Failure handling matches the bitmap constructor: a throw from any default leaves
            // succeeded false, so DisposeFrame runs.
            try
            {
                _Color = RgbColor.Black;
                _Font = new Font();
                _Text = "";
                _TextBox = new System.Drawing.RectangleF();
                _Justification = PsdTextJustification.Left;
                _FirstLineIndent = _LeftIndent = _RightIndent = 0;
                _SpaceBeforeParagraph = _SpaceAfterParagraph = 0;

                succeeded = true;
            }
            finally
            {
                if (!succeeded)
                    DisposeFrame();
            }
        }

        /// <summary>
        /// Gets frame type of the PSD text frame.
        /// </summary>
        public sealed override PsdFrameType Type
        {
            get 
            {
                // Always reports Text, regardless of the unknown-layer flag that the base Type
                // checks.
                return PsdFrameType.Text;
            }
        }

        /// <summary>
        /// Gets or sets the text of the text frame.
        /// </summary>
        public string Text
        {
            get
            {
                string returnValue = null;

                // The lock is held across _Text, so a first read that loads from the reader does
                // so under the frame lock.
                Lock();
                try
                {
                    returnValue = _Text;
                }
                finally
                {
                    Unlock();
                }

                return returnValue;
            }

            set
            {
                // Assigning only marks the text loaded; null is stored as given, with no check.
                Lock();

                try
                {
                    _Text = value;
                }
                finally
                {
                    Unlock();
                }
            }
        }

        /// <summary>
        /// Gets or sets the text box of the text frame.
        /// </summary>
        public System.Drawing.RectangleF TextBox
        {
            get
            {
                // Set only to satisfy definite assignment; the value from _TextBox replaces it
                // before the return.
                System.Drawing.RectangleF returnValue = new System.Drawing.RectangleF();
                Lock();
                try
                {
                    returnValue = _TextBox;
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
                    _TextBox = value;
                }
                finally
                {
                    Unlock();
                }
            }
        }

        /// <summary>
        /// Gets or sets the font of the text frame.
        /// </summary>
        public Font Font
        {
            get
            {
                Font returnValue = null;

                Lock();
                try
                {
                    returnValue = _Font;
                }
                finally
                {
                    Unlock();
                }

                // Returns the cached Font reference itself, so callers holding it share one object
                // with this frame.
                return returnValue;
            }

            set
            {
                Lock();

                try
                {
                    _Font = value;
                }
                finally
                {
                    Unlock();
                }
            }
        }

        /// <summary>
        /// Gets or sets the PsdTextJustification of the text frame.
        /// </summary>
        public PsdTextJustification Justification
        {
            get
            {
                PsdTextJustification returnValue;

                Lock();
                try
                {
                    returnValue = _Justification;
                }
                finally
                {
                    Unlock();
                }

                return returnValue;
            }

            set
            {
                // The public setter only takes the lock; the enum check happens in the underscore
                // setter.
                Lock();

                try
                {
                    // If validation in _Justification's setter throws, the finally block still
                    // releases the lock.
                    _Justification = value;
                }
                finally
                {
                    Unlock();
                }
            }
        }

        /// <summary>
        /// Gets or sets the first line indent.
        /// </summary>
        public int FirstLineIndent
        {
            get
            {
                int returnValue;

                Lock();
                try
                {
                    returnValue = _FirstLineIndent;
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
                    // Any int is accepted; none of the indent or paragraph-spacing setters checks
                    // a range.
                    _FirstLineIndent = value;
                }
                finally
                {
                    Unlock();
                }
            }
        }

        /// <summary>
        /// Gets or sets the left indent.
        /// </summary>
        public int LeftIndent
        {
            get
            {
                int returnValue;

                Lock();
                try
                {
                    returnValue = _LeftIndent;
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
                    _LeftIndent = value;
                }
                finally
                {
                    Unlock();
                }
            }
        }

        /// <summary>
        /// Gets or sets the right indent.
        /// </summary>
        public int RightIndent
        {
            get
            {
                int returnValue;

                Lock();
                try
                {
                    returnValue = _RightIndent;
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
                    _RightIndent = value;
                }
                finally
                {
                    Unlock();
                }
            }
        }

        /// <summary>
        /// Gets or sets the space before a paragraph.
        /// </summary>
        public int SpaceBeforeParagraph
        {
            get
            {
                int returnValue;

                Lock();
                try
                {
                    returnValue = _SpaceBeforeParagraph;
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
                    _SpaceBeforeParagraph = value;
                }
                finally
                {
                    Unlock();
                }
            }
        }

        /// <summary>
        /// Gets or sets the space after a paragraph.
        /// </summary>
        public int SpaceAfterParagraph
        {
            get
            {
                int returnValue;

                Lock();
                try
                {
                    returnValue = _SpaceAfterParagraph;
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
                    _SpaceAfterParagraph = value;
                }
                finally
                {
                    Unlock();
                }
            }
        }

        /// <summary>
        /// Gets or sets the text color. Reading it can load the color from the reader on first
        /// access.
        /// </summary>
        public Color Color
        {
            get
            {
                // Color is a reference type here; the value returned is whatever _Color holds
                // after any lazy load.
                Color returnValue = null;

                Lock();
                try
                {
                    returnValue = _Color;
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
                    _Color = value;
                }
                finally
                {
                    Unlock();
                }
            }
        }

        /// <summary>
        /// Read-only. Each read builds a new SolidBrush from the current Color through _TextBrush.
        /// </summary>
        public SolidBrush TextBrush
        {
            get
            {
                SolidBrush returnValue = null;

                Lock();
                try
                {
                    returnValue = _TextBrush;
                }
                finally
                {
                    Unlock();
                }

                return returnValue;
            }
        }

        /// <summary>
        /// Gets or sets the text of the text frame.
        /// </summary>
        internal string _Text
        {
            get
            {
                // The loader is called with this frame. The getter then returns m_pText as it
                // stands, whether or not the loader assigned it.
                if (!m_bTextLoaded)
                    ((AdvancedPsdReader)m_pProxy._FormatReader)._FrameLoadText(this);

                return m_pText;
            }

            set
            {
                m_bTextLoaded = true;
                m_pText = value;
            }
        }

        /// <summary>
        /// Gets or sets the text box of the text frame.
        /// </summary>
        internal System.Drawing.RectangleF _TextBox
        {
            // Follows the same lazy-load rule as _Text, with _FrameLoadTextBox as the loader. The
            // struct is returned by value, so callers get a copy.
            get
            {
                if (!m_bTextBoxLoaded)
                    ((AdvancedPsdReader)m_pProxy._FormatReader)._FrameLoadTextBox(this);

                return m_objTextBox;
            }

            set
            {
                // Setting the value marks it loaded, so a later get never asks the reader again,
                // even for a frame that came from a file.
                m_bTextBoxLoaded = true;
                m_objTextBox = value;
            }
        }

        /// <summary>
        /// Gets or sets the font of the text frame.
        /// </summary>
        internal Font _Font
        {
            get
            {
                // Follows the same lazy pattern as _Text: the loader gets this frame, and the
                // cached m_pFont is returned afterwards.
                if (!m_bFontLoaded)
                    ((AdvancedPsdReader)m_pProxy._FormatReader)._FrameLoadFont(this);

                return m_pFont;
            }

            set
            {
                m_bFontLoaded = true;
                m_pFont = value;
            }
        }

        /// <summary>
        /// Gets or sets the PsdTextJustification of the text frame.
        /// </summary>
        internal PsdTextJustification _Justification
        {
            get
            {
                if (!m_bJustificationLoaded)
                    ((AdvancedPsdReader)m_pProxy._FormatReader)._FrameLoadJustification(this);

                return m_enJustification;
            }

            set
            {
                // Validation runs before the flag and the field change. If ValidateEnum throws for
                // a value outside PsdTextJustification, the previous state stays as it was.
                Validator.ValidateEnum("justification", typeof(PsdTextJustification), value);
                m_bJustificationLoaded = true;
                m_enJustification = value;
            }
        }

        /// <summary>
        /// Gets or sets the first line indent.
        /// </summary>
        internal int _FirstLineIndent
        {
            get
            {
                if (!m_bFirstLineIndentLoaded)
                    ((AdvancedPsdReader)m_pProxy._FormatReader)._FrameLoadFirstLineIndent(this);

                return m_intFirstLineIndent;
            }

            set
            {
                m_bFirstLineIndentLoaded = true;
                m_intFirstLineIndent = value;
            }
        }

        /// <summary>
        /// Gets or sets the left indent.
        /// </summary>
        internal int _LeftIndent
        {
            get
            {
                if (!m_bLeftIndentLoaded)
                    ((AdvancedPsdReader)m_pProxy._FormatReader)._FrameLoadLeftIndent(this);

                return m_intLeftIndent;
            }

            set
            {
                m_bLeftIndentLoaded = true;
                m_intLeftIndent = value;
            }
        }

        /// <summary>
        /// Gets or sets the right indent.
        /// </summary>
        internal int _RightIndent
        {
            get
            {
                // Each indent and spacing value has its own loader, so reading one value does not
                // load the others.
                if (!m_bRightIndentLoaded)
                    ((AdvancedPsdReader)m_pProxy._FormatReader)._FrameLoadRightIndent(this);

                return m_intRightIndent;
            }

            set
            {
                m_bRightIndentLoaded = true;
                m_intRightIndent = value;
            }
        }

        /// <summary>
        /// Gets or sets the space before a paragraph.
        /// </summary>
        internal int _SpaceBeforeParagraph
        {
            get
            {
                if (!m_bSpaceBeforeParagraphLoaded)
                    ((AdvancedPsdReader)m_pProxy._FormatReader)._FrameLoadSpaceBeforeParagraph(this);

                return m_intSpaceBeforeParagraph;
            }

            set
            {
                m_bSpaceBeforeParagraphLoaded = true;
                m_intSpaceBeforeParagraph = value;
            }
        }

        /// <summary>
        /// Gets or sets the space after a paragraph.
        /// </summary>
        internal int _SpaceAfterParagraph
        {
            get
            {
                if (!m_bSpaceAfterParagraphLoaded)
                    ((AdvancedPsdReader)m_pProxy._FormatReader)._FrameLoadSpaceAfterParagraph(this);

                return m_intSpaceAfterParagraph;
            }

            set
            {
                m_bSpaceAfterParagraphLoaded = true;
                m_intSpaceAfterParagraph = value;
            }
        }

        /// <summary>
        /// Gets or sets the color of the text frame.
        /// </summary>
        internal Color _Color
        {
            get
            {
                // Until the color is loaded, both the Color getter and TextBrush go through this
                // call to the reader.
                if (!m_bColorLoaded)
                    ((AdvancedPsdReader)m_pProxy._FormatReader)._FrameLoadColor(this);

                return m_pColor;
            }

            set
            {
                m_bColorLoaded = true;
                m_pColor = value;
            }
        }

        /// <summary>
        /// Gets a solid brush that can be used for drawing text with the text frame.
        /// </summary>
        internal SolidBrush _TextBrush
        {
            get
            {
                // A new converter is made on each read and set to 24-bit RGB, so the stored color
                // is converted to that format before the cast.
                PixelFormatConverter converter = new PixelFormatConverter();
                converter.DestinationPixelFormat = PixelFormat.Format24bppRgb;

                // Reading _Color here can itself trigger the reader load. The cast expects the
                // converter to return an RgbColor for this destination format; otherwise the
                // runtime throws InvalidCastException.
                RgbColor rgb = (RgbColor)converter.ConvertColor(_Color);

                // A new brush is returned on every call, and nothing is cached.
                return new SolidBrush(rgb);
            }
        }

        /// <summary>
        /// Suppresses finalization and then calls Dispose(false), the same steps as DisposeFrame.
        /// The constructors here call DisposeFrame, not this method, when they fail.
        /// </summary>
        public void DisposeTextFrame()
        {
            GC.SuppressFinalize(this);
            Dispose(false);
        }
    }
}
