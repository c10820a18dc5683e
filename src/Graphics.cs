using System;

namespace Dalrivex.GraphicsMill
{
    /// <summary>
    /// Base class of the library's shared modules; the finalizer disposes a module that was not
    /// disposed by its owner.
    /// </summary>
    public abstract class LibraryModuleAbstract : IDisposable
    {
        ~LibraryModuleAbstract()
        {
            Dispose(false);
        }

        void IDisposable.Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The base module holds nothing to release; modules that own resources override this.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>
    /// Layout of a pixel in a bitmap.
    /// </summary>
    public enum PixelFormat
    {
        Format24bppRgb = 1,
    }

    /// <summary>
    /// Represents a bitmap made in code: its size and pixel format.
    /// </summary>
    public class Bitmap
    {
        private int m_intWidth;
        private int m_intHeight;
        private PixelFormat m_enPixelFormat;

        public Bitmap(int width, int height, PixelFormat pixelFormat)
        {
            m_intWidth = width;
            m_intHeight = height;
            m_enPixelFormat = pixelFormat;
        }

        public int Width
        {
            get { return m_intWidth; }
        }

        public int Height
        {
            get { return m_intHeight; }
        }

        public PixelFormat PixelFormat
        {
            get { return m_enPixelFormat; }
        }
    }

    /// <summary>
    /// Base class of the colours of any colour space.
    /// </summary>
    public abstract class Color
    {
    }

    /// <summary>
    /// Represents a colour with alpha, red, green and blue channels of 0 to 255.
    /// </summary>
    public class RgbColor : Color
    {
        private byte m_intA;
        private byte m_intR;
        private byte m_intG;
        private byte m_intB;

        public RgbColor(byte a, byte r, byte g, byte b)
        {
            m_intA = a;
            m_intR = r;
            m_intG = g;
            m_intB = b;
        }

        /// <summary>
        /// Gets an opaque black.
        /// </summary>
        public static RgbColor Black
        {
            get { return new RgbColor(255, 0, 0, 0); }
        }

        public byte A
        {
            get { return m_intA; }
        }

        public byte R
        {
            get { return m_intR; }
        }

        public byte G
        {
            get { return m_intG; }
        }

        public byte B
        {
            get { return m_intB; }
        }
    }

    internal partial class Validator
    {
        /// <summary>
        /// Throws an ArgumentException naming the parameter when the value is not defined in the
        /// enum type.
        /// </summary>
        internal static void ValidateEnum(string name, Type enumType, object value)
        {
            if (!Enum.IsDefined(enumType, value))
                throw new ArgumentException("The value " + value + " is not defined in " + enumType.Name + ".", name);
        }
    }
}

namespace Dalrivex.GraphicsMill.Drawing
{
    /// <summary>
    /// Represents a font by its name and size in points.
    /// </summary>
    public class Font
    {
        private string m_pName;
        private float m_fltSize;

        /// <summary>
        /// Creates a plain default font: Arial, 12 points.
        /// </summary>
        public Font() : this("Arial", 12f)
        {
        }

        public Font(string name, float size)
        {
            m_pName = name;
            m_fltSize = size;
        }

        public string Name
        {
            get { return m_pName; }
        }

        public float Size
        {
            get { return m_fltSize; }
        }
    }

    /// <summary>
    /// Represents a brush that fills with one colour.
    /// </summary>
    public class SolidBrush
    {
        private RgbColor m_pColor;

        public SolidBrush(RgbColor color)
        {
            m_pColor = color;
        }

        public Color Color
        {
            get { return m_pColor; }
        }
    }
}

namespace Dalrivex.GraphicsMill.Transforms
{
    /// <summary>
    /// Converts colours to a destination pixel format.
    /// </summary>
    public class PixelFormatConverter
    {
        private PixelFormat m_enDestinationPixelFormat = PixelFormat.Format24bppRgb;

        public PixelFormat DestinationPixelFormat
        {
            get { return m_enDestinationPixelFormat; }
            set { m_enDestinationPixelFormat = value; }
        }

        /// <summary>
        /// Converts the colour to the destination format; 24-bit RGB has no alpha, so the result
        /// is opaque.
        /// </summary>
        public Color ConvertColor(Color color)
        {
            RgbColor rgb = (RgbColor)color;

            return new RgbColor(255, rgb.R, rgb.G, rgb.B);
        }
    }
}
