/*
 * Defines two enumerations with explicit integer values, one for frame kinds and one for text
 * justification.
 */
using Dalrivex.GraphicsMill;

namespace Dalrivex.GraphicsMill.Codecs
{
    public enum PsdFrameType
    {
        /// <summary>
        /// Value zero, so default(PsdFrameType) and unassigned fields of this type read as Unknown.
        /// </summary>
        Unknown = 0,
        Raster = 1,
        Text = 2,
    }
    public enum PsdTextJustification
    {
        Left = 0,
        Center = 1,
        Right = 2,
        LastLeft = 3,
        LastCenter = 4,
        LastRight = 5,
        All = 6,
    }
}
