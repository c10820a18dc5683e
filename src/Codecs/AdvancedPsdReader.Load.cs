using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Dalrivex.GraphicsMill.Drawing;

namespace Dalrivex.GraphicsMill.Codecs
{
    /// <summary>
    /// Reads the PSD file: header, image resources, layer records and their type tool data.
    /// </summary>
    public sealed partial class AdvancedPsdReader
    {
        /// <summary>
        /// The file's justification numbers, in its order, as PsdTextJustification values.
        /// </summary>
        private static readonly PsdTextJustification[] s_pJustifications =
        {
            PsdTextJustification.Left, PsdTextJustification.Right, PsdTextJustification.Center,
            PsdTextJustification.LastLeft, PsdTextJustification.LastRight, PsdTextJustification.LastCenter,
            PsdTextJustification.All,
        };

        /// <summary>
        /// Bytes per value of each TIFF field type, by type number.
        /// </summary>
        private static readonly int[] s_pTiffTypeSizes = { 1, 1, 1, 2, 4, 8, 1, 1, 2, 4, 8, 4, 8 };

        /// <summary>
        /// Where the image resources lie, and each layer record's flags and additional
        /// information blocks (key to the offset of the block's data); set by LoadFrameCount.
        /// </summary>
        private long m_intResourcesOffset;
        private long m_intResourcesLength;
        private byte[] m_pLayerFlags;
        private Dictionary<string, long>[] m_pLayerBlocks;

        /// <summary>
        /// Initializes a new, unopened reader.
        /// </summary>
        public AdvancedPsdReader()
        {
            m_pProxy = new FormatReaderProxy(this);
        }

        /// <summary>
        /// Checks the header, finds the image resources and reads the layer records; a file that
        /// is not a version 1 PSD is refused.
        /// </summary>
        private void LoadFrameCount()
        {
            m_pProxy.Position = 0;
            if (Encoding.ASCII.GetString(m_pProxy.ReadBytes(4)) != "8BPS" || m_pProxy.ReadUInt16() != 1)
                throw new FormatException("The file is not a PSD document (version 1).");

            m_pProxy.Position = 26;
            SkipSection();
            m_intResourcesLength = m_pProxy.ReadInt32();
            m_intResourcesOffset = m_pProxy.Position;
            m_pProxy.Position += m_intResourcesLength;

            int count = 0;
            if (m_pProxy.ReadInt32() > 0 && m_pProxy.ReadInt32() > 0)
                count = Math.Abs((short)m_pProxy.ReadUInt16());

            m_pLayerFlags = new byte[count];
            m_pLayerBlocks = new Dictionary<string, long>[count];
            for (int i = 0; i < count; i++)
            {
                m_pProxy.Position += 16;
                int channels = m_pProxy.ReadUInt16();
                m_pProxy.Position += channels * 6 + 10;
                m_pLayerFlags[i] = m_pProxy.ReadBytes(2)[0];

                int extraLength = m_pProxy.ReadInt32();
                long end = m_pProxy.Position + extraLength;
                SkipSection();
                SkipSection();
                int nameLength = m_pProxy.ReadBytes(1)[0];
                m_pProxy.Position += ((nameLength + 4) & ~3) - 1;

                m_pLayerBlocks[i] = new Dictionary<string, long>();
                while (m_pProxy.Position + 12 <= end)
                {
                    m_pProxy.Position += 4;
                    string key = Encoding.ASCII.GetString(m_pProxy.ReadBytes(4));
                    long length = m_pProxy.ReadInt32();
                    m_pLayerBlocks[i][key] = m_pProxy.Position;
                    m_pProxy.Position += length;
                }

                m_pProxy.Position = end;
            }

            _FrameCount = count;
        }

        /// <summary>
        /// Skips a section that starts with its length.
        /// </summary>
        private void SkipSection()
        {
            int length = m_pProxy.ReadInt32();
            m_pProxy.Position += length;
        }

        private void LoadWidth()
        {
            m_pProxy.Position = 18;
            m_intWidth = m_pProxy.ReadInt32();
        }

        private void LoadHeight()
        {
            m_pProxy.Position = 14;
            m_intHeight = m_pProxy.ReadInt32();
        }

        /// <summary>
        /// A layer with type tool data is a text frame, a group's start or end marker is an
        /// unknown frame, and any other layer is a raster frame.
        /// </summary>
        protected internal sealed override Frame OnLoadFrame(int index)
        {
            if (m_pLayerBlocks[index].ContainsKey("TySh"))
                return new AdvancedPsdTextFrame(this, index);

            long offset;
            bool isFrameUnknown = false;
            if (m_pLayerBlocks[index].TryGetValue("lsct", out offset))
            {
                m_pProxy.Position = offset;
                int sectionType = m_pProxy.ReadInt32();
                isFrameUnknown = sectionType >= 1 && sectionType <= 3;
            }

            return new AdvancedPsdFrame(this, index, isFrameUnknown);
        }

        /// <summary>
        /// Bit 1 of the layer record's flags is set when the layer is hidden.
        /// </summary>
        internal void _FrameLoadVisible(AdvancedPsdFrame frame)
        {
            frame._Visible = (m_pLayerFlags[frame._Index] & 2) == 0;
        }

        internal void _FrameLoadText(AdvancedPsdTextFrame frame)
        {
            frame._Text = (string)LoadTypeTool(frame)["Txt "];
        }

        /// <summary>
        /// The descriptor's bounds moved by the transform's translation; empty without bounds.
        /// </summary>
        internal void _FrameLoadTextBox(AdvancedPsdTextFrame frame)
        {
            Dictionary<string, object> typeTool = LoadTypeTool(frame);
            System.Drawing.RectangleF textBox = new System.Drawing.RectangleF();

            object value;
            if (typeTool.TryGetValue("bounds", out value))
            {
                Dictionary<string, object> bounds = (Dictionary<string, object>)value;
                double[] transform = (double[])typeTool["Trnf"];
                textBox = System.Drawing.RectangleF.FromLTRB(
                    (float)((double)bounds["Left"] + transform[4]), (float)((double)bounds["Top "] + transform[5]),
                    (float)((double)bounds["Rght"] + transform[4]), (float)((double)bounds["Btom"] + transform[5]));
            }

            frame._TextBox = textBox;
        }

        /// <summary>
        /// The first style run's font, an index into the resource dictionary's font set, and size.
        /// </summary>
        internal void _FrameLoadFont(AdvancedPsdTextFrame frame)
        {
            Dictionary<string, object> engineData = LoadEngineData(frame);
            Dictionary<string, object> style = LoadFirstRun(engineData, "StyleRun", "StyleSheet", "StyleSheetData");
            List<object> fontSet = (List<object>)((Dictionary<string, object>)engineData["ResourceDict"])["FontSet"];
            Dictionary<string, object> font = (Dictionary<string, object>)fontSet[(int)(double)style["Font"]];

            frame._Font = new Font((string)font["Name"], (float)(double)style["FontSize"]);
        }

        /// <summary>
        /// The first style run's fill colour, whose values are A, R, G and B from 0 to 1.
        /// </summary>
        internal void _FrameLoadColor(AdvancedPsdTextFrame frame)
        {
            Dictionary<string, object> style = LoadFirstRun(LoadEngineData(frame), "StyleRun", "StyleSheet", "StyleSheetData");
            List<object> values = (List<object>)((Dictionary<string, object>)style["FillColor"])["Values"];
            byte[] channels = new byte[4];
            for (int i = 0; i < 4; i++)
                channels[i] = (byte)Math.Round((double)values[i] * 255);

            frame._Color = new RgbColor(channels[0], channels[1], channels[2], channels[3]);
        }

        internal void _FrameLoadJustification(AdvancedPsdTextFrame frame)
        {
            frame._Justification = s_pJustifications[LoadParagraphValue(frame, "Justification")];
        }

        internal void _FrameLoadFirstLineIndent(AdvancedPsdTextFrame frame)
        {
            frame._FirstLineIndent = LoadParagraphValue(frame, "FirstLineIndent");
        }

        internal void _FrameLoadLeftIndent(AdvancedPsdTextFrame frame)
        {
            frame._LeftIndent = LoadParagraphValue(frame, "StartIndent");
        }

        internal void _FrameLoadRightIndent(AdvancedPsdTextFrame frame)
        {
            frame._RightIndent = LoadParagraphValue(frame, "EndIndent");
        }

        internal void _FrameLoadSpaceBeforeParagraph(AdvancedPsdTextFrame frame)
        {
            frame._SpaceBeforeParagraph = LoadParagraphValue(frame, "SpaceBefore");
        }

        internal void _FrameLoadSpaceAfterParagraph(AdvancedPsdTextFrame frame)
        {
            frame._SpaceAfterParagraph = LoadParagraphValue(frame, "SpaceAfter");
        }

        /// <summary>
        /// Reads the layer's 'TySh' block: its text descriptor, with the transform added as
        /// 'Trnf' (xx, xy, yx, yy, tx, ty).
        /// </summary>
        private Dictionary<string, object> LoadTypeTool(AdvancedPsdTextFrame frame)
        {
            m_pProxy.Position = m_pLayerBlocks[frame._Index]["TySh"] + 2;
            double[] transform = new double[6];
            for (int i = 0; i < 6; i++)
                transform[i] = m_pProxy.ReadDouble();

            m_pProxy.Position += 6;
            Dictionary<string, object> descriptor = ReadDescriptor();
            descriptor["Trnf"] = transform;

            return descriptor;
        }

        private Dictionary<string, object> ReadDescriptor()
        {
            int nameLength = m_pProxy.ReadInt32();
            m_pProxy.Position += nameLength * 2;
            ReadKey();

            int count = m_pProxy.ReadInt32();
            Dictionary<string, object> items = new Dictionary<string, object>();
            for (int i = 0; i < count; i++)
            {
                string key = ReadKey();
                items[key] = ReadDescriptorValue();
            }

            return items;
        }

        /// <summary>
        /// Reads an ID: a length, then that many characters, or four when the length is 0.
        /// </summary>
        private string ReadKey()
        {
            int length = m_pProxy.ReadInt32();

            return Encoding.ASCII.GetString(m_pProxy.ReadBytes(length == 0 ? 4 : length));
        }

        private object ReadDescriptorValue()
        {
            string type = Encoding.ASCII.GetString(m_pProxy.ReadBytes(4));
            switch (type)
            {
                case "TEXT":
                    return Encoding.BigEndianUnicode.GetString(m_pProxy.ReadBytes(m_pProxy.ReadInt32() * 2)).TrimEnd('\0');
                case "enum":
                    ReadKey();
                    return ReadKey();
                case "long":
                    return m_pProxy.ReadInt32();
                case "doub":
                    return m_pProxy.ReadDouble();
                case "UntF":
                    m_pProxy.Position += 4;
                    return m_pProxy.ReadDouble();
                case "bool":
                    return m_pProxy.ReadBytes(1)[0] != 0;
                case "Objc":
                    return ReadDescriptor();
                case "VlLs":
                    int count = m_pProxy.ReadInt32();
                    List<object> list = new List<object>();
                    for (int i = 0; i < count; i++)
                        list.Add(ReadDescriptorValue());
                    return list;
                case "tdta":
                    return m_pProxy.ReadBytes(m_pProxy.ReadInt32());
                default:
                    throw new FormatException("The text descriptor holds an item of the unsupported type '" + type + "'.");
            }
        }

        private Dictionary<string, object> LoadEngineData(AdvancedPsdTextFrame frame)
        {
            int index = 0;

            return (Dictionary<string, object>)ParseEngineData((byte[])LoadTypeTool(frame)["EngineData"], ref index);
        }

        /// <summary>
        /// Gets /EngineDict /RUN /RunArray [0] /SHEET /DATA from the engine data.
        /// </summary>
        private static Dictionary<string, object> LoadFirstRun(Dictionary<string, object> engineData, string run, string sheet, string data)
        {
            Dictionary<string, object> runs = (Dictionary<string, object>)((Dictionary<string, object>)engineData["EngineDict"])[run];
            Dictionary<string, object> first = (Dictionary<string, object>)((List<object>)runs["RunArray"])[0];

            return (Dictionary<string, object>)((Dictionary<string, object>)first[sheet])[data];
        }

        /// <summary>
        /// A property of the first paragraph run, rounded to int.
        /// </summary>
        private int LoadParagraphValue(AdvancedPsdTextFrame frame, string name)
        {
            Dictionary<string, object> properties = LoadFirstRun(LoadEngineData(frame), "ParagraphRun", "ParagraphSheet", "Properties");

            return (int)Math.Round((double)properties[name]);
        }

        /// <summary>
        /// Parses one engine data value: a &lt;&lt; &gt;&gt; dictionary, a [ ] list, a ( ) string
        /// (UTF-16BE after FE FF, with \ escapes), a /Name, true, false or a number.
        /// </summary>
        private static object ParseEngineData(byte[] data, ref int index)
        {
            while (data[index] <= ' ')
                index++;

            if (data[index] == '<')
            {
                Dictionary<string, object> dictionary = new Dictionary<string, object>();
                for (index += 2; ; )
                {
                    object key = ParseEngineData(data, ref index);
                    if (key == null)
                        return dictionary;

                    dictionary[(string)key] = ParseEngineData(data, ref index);
                }
            }

            if (data[index] == '[')
            {
                List<object> list = new List<object>();
                for (index++; ; )
                {
                    object item = ParseEngineData(data, ref index);
                    if (item == null)
                        return list;

                    list.Add(item);
                }
            }

            if (data[index] == '>' || data[index] == ']')
            {
                index += data[index] == '>' ? 2 : 1;
                return null;
            }

            if (data[index] == '(')
            {
                List<byte> bytes = new List<byte>();
                for (index++; data[index] != ')'; index++)
                {
                    if (data[index] == '\\')
                        index++;
                    bytes.Add(data[index]);
                }
                index++;

                byte[] text = bytes.ToArray();
                if (text.Length >= 2 && text[0] == 0xFE && text[1] == 0xFF)
                    return Encoding.BigEndianUnicode.GetString(text, 2, text.Length - 2);

                return Encoding.Latin1.GetString(text);
            }

            int start = index;
            for (index++; data[index] > ' ' && "/<>[]()".IndexOf((char)data[index]) < 0; index++)
            {
            }

            string token = Encoding.ASCII.GetString(data, start, index - start);
            if (token[0] == '/')
                return token.Substring(1);
            if (token == "true" || token == "false")
                return token == "true";

            return double.Parse(token, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Finds an image resource ('8BIM' block) by ID; null when the file has none.
        /// </summary>
        private byte[] LoadResource(int id)
        {
            long end = m_intResourcesOffset + m_intResourcesLength;
            for (long position = m_intResourcesOffset; position < end; )
            {
                m_pProxy.Position = position + 4;
                int resourceId = m_pProxy.ReadUInt16();
                int nameLength = m_pProxy.ReadBytes(1)[0];
                m_pProxy.Position += ((nameLength + 2) & ~1) - 1;

                int size = m_pProxy.ReadInt32();
                if (resourceId == id)
                    return m_pProxy.ReadBytes(size);

                position = m_pProxy.Position + ((size + 1) & ~1);
            }

            return null;
        }

        /// <summary>
        /// Reads resource 1058, a TIFF stream: IFD0 and the Exif sub-IFD.
        /// </summary>
        private void LoadExif()
        {
            byte[] tiff = LoadResource(1058);
            ExifDictionary exif = null;
            if (tiff != null)
            {
                exif = new ExifDictionary();
                bool littleEndian = tiff[0] == 'I';
                ReadIfd(tiff, (int)ReadTiffNumber(tiff, 4, 4, littleEndian), littleEndian, exif);
            }

            _Exif = exif;
        }

        /// <summary>
        /// ASCII as a string, one SHORT or LONG as an int, one RATIONAL as a double, and any
        /// other value as its raw bytes; the Exif IFD pointer (0x8769) is followed.
        /// </summary>
        private static void ReadIfd(byte[] tiff, int offset, bool littleEndian, ExifDictionary exif)
        {
            int count = (int)ReadTiffNumber(tiff, offset, 2, littleEndian);
            for (int i = 0; i < count; i++)
            {
                int entry = offset + 2 + i * 12;
                int tag = (int)ReadTiffNumber(tiff, entry, 2, littleEndian);
                int type = (int)ReadTiffNumber(tiff, entry + 2, 2, littleEndian);
                int valueCount = (int)ReadTiffNumber(tiff, entry + 4, 4, littleEndian);
                int size = valueCount * (type < s_pTiffTypeSizes.Length ? s_pTiffTypeSizes[type] : 1);
                int at = size <= 4 ? entry + 8 : (int)ReadTiffNumber(tiff, entry + 8, 4, littleEndian);

                object value;
                if (type == 2)
                    value = Encoding.ASCII.GetString(tiff, at, size).TrimEnd('\0');
                else if ((type == 3 || type == 4) && valueCount == 1)
                    value = (int)ReadTiffNumber(tiff, at, type == 3 ? 2 : 4, littleEndian);
                else if (type == 5 && valueCount == 1)
                    value = (double)ReadTiffNumber(tiff, at, 4, littleEndian) / ReadTiffNumber(tiff, at + 4, 4, littleEndian);
                else
                    value = tiff.AsSpan(at, size).ToArray();

                exif[tag] = value;
                if (tag == 0x8769)
                    ReadIfd(tiff, (int)value, littleEndian, exif);
            }
        }

        private static uint ReadTiffNumber(byte[] tiff, int offset, int size, bool littleEndian)
        {
            ReadOnlySpan<byte> bytes = tiff.AsSpan(offset, size);
            if (size == 2)
                return littleEndian ? BinaryPrimitives.ReadUInt16LittleEndian(bytes) : BinaryPrimitives.ReadUInt16BigEndian(bytes);

            return littleEndian ? BinaryPrimitives.ReadUInt32LittleEndian(bytes) : BinaryPrimitives.ReadUInt32BigEndian(bytes);
        }

        /// <summary>
        /// Reads resource 1028's IPTC-NAA datasets; record 2's go in as text by dataset number,
        /// and a repeated dataset keeps all its values as a string[].
        /// </summary>
        private void LoadIptc()
        {
            byte[] data = LoadResource(1028);
            IptcDictionary iptc = null;
            if (data != null)
            {
                iptc = new IptcDictionary();
                for (int i = 0; i + 5 <= data.Length && data[i] == 0x1C; )
                {
                    int length = data[i + 3] << 8 | data[i + 4];
                    if (data[i + 1] == 2)
                    {
                        string value = Encoding.UTF8.GetString(data, i + 5, length);
                        object existing;
                        if (iptc.TryGetValue(data[i + 2], out existing))
                        {
                            List<string> values = new List<string>(existing as string[] ?? new string[] { (string)existing });
                            values.Add(value);
                            iptc[data[i + 2]] = values.ToArray();
                        }
                        else
                            iptc[data[i + 2]] = value;
                    }

                    i += 5 + length;
                }
            }

            _Iptc = iptc;
        }
    }
}
