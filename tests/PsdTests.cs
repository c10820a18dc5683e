/*
 * Checks the Advanced PSD reader and its frames against fixture files in a data folder beside the
 * test assembly. Most tests open layers.psd through Open, which leaves the reader holding size,
 * frames and metadata. Frames come from LoadFrame by index and are cast to the frame types to read
 * their properties. Close or a failed Open is expected to leave the reader empty, and frames built
 * in code are expected to keep whatever the caller sets.
 */
using System;
using System.Drawing;
using System.IO;
using Dalrivex.GraphicsMill;
using Dalrivex.GraphicsMill.Codecs;
using Dalrivex.GraphicsMill.Drawing;
using Xunit;

namespace Dalrivex.GraphicsMill.Tests
{
    /// <summary>
    /// The jobs of the Advanced PSD reader and frames, on the PSDs that data/make.js writes.
    /// </summary>
    public class PsdTests
    {
        private static string Data(string name)
        {
            // Resolves against the build output folder rather than the working directory, so the
            // fixtures must be copied next to the test binaries.
            return Path.Combine(AppContext.BaseDirectory, "data", name);
        }

        private static AdvancedPsdReader Open(string name)
        {
            AdvancedPsdReader reader = new AdvancedPsdReader();
            reader.Open(Data(name));
            return reader;
        }

        private static void AssertColor(Dalrivex.GraphicsMill.Color color, byte a, byte r, byte g, byte b)
        {
            // Assert.IsType fails unless the colour is exactly RgbColor, and returns it already
            // cast.
            RgbColor rgb = Assert.IsType<RgbColor>(color);
            // Comparing the four channels as one array puts every channel in the failure message,
            // not just the first that differs.
            Assert.Equal(new byte[] { a, r, g, b }, new byte[] { rgb.A, rgb.R, rgb.G, rgb.B });
        }

        [Fact]
        public void OpenGivesSizeAndCloseClearsIt()
        {
            AdvancedPsdReader reader = Open("layers.psd");
            Assert.Equal(64, reader.Width);
            Assert.Equal(48, reader.Height);
            Assert.Equal(7, reader.FrameCount);

            reader.Close();
            // Close is expected to reset size and frame count to zero, not keep the last file's
            // values.
            Assert.Equal(0, reader.Width);
            Assert.Equal(0, reader.Height);
            Assert.Equal(0, reader.FrameCount);
        }

        [Fact]
        public void OpenRefusesWhatIsNotAVersion1Psd()
        {
            string junk = Path.GetTempFileName();
            string version2 = Path.GetTempFileName();
            File.WriteAllText(junk, "not a PSD at all");
            byte[] psd = File.ReadAllBytes(Data("layers.psd"));
            // Byte 5 is the low byte of the big-endian version field that follows the four-byte
            // signature, so this copy is a real layered file in every other respect but claims
            // version 2.
            psd[5] = 2;
            File.WriteAllBytes(version2, psd);

            AdvancedPsdReader reader = new AdvancedPsdReader();
            Assert.Throws<FormatException>(() => reader.Open(junk));
            // Opening the same reader after a failure must fail again on the version alone, and
            // FrameCount must still be zero.
            Assert.Throws<FormatException>(() => reader.Open(version2));
            Assert.Equal(0, reader.FrameCount);

            File.Delete(junk);
            File.Delete(version2);
        }

        [Fact]
        public void LayersLoadAsFramesInFileOrder()
        {
            AdvancedPsdReader reader = Open("layers.psd");
            PsdFrameType[] types = new PsdFrameType[reader.FrameCount];
            // Indexes run 0 to FrameCount - 1, here 0 to 6, so LoadFrame(7) below is the first
            // index past the end.
            for (int i = 0; i < types.Length; i++)
                types[i] = ((AdvancedPsdFrame)reader.LoadFrame(i)).Type;

            // Unknown frames sit between raster ones, so a layer type the reader does not
            // recognise must not stop the later layers from loading.
            Assert.Equal(new[] { PsdFrameType.Raster, PsdFrameType.Raster, PsdFrameType.Unknown, PsdFrameType.Raster,
                PsdFrameType.Unknown, PsdFrameType.Text, PsdFrameType.Text }, types);
            Assert.IsType<AdvancedPsdTextFrame>(reader.LoadFrame(5));
            Assert.Throws<ArgumentOutOfRangeException>(() => reader.LoadFrame(-1));
            Assert.Throws<ArgumentOutOfRangeException>(() => reader.LoadFrame(7));
        }

        [Fact]
        public void VisibleComesFromTheFlagsUntilTheCallerSetsIt()
        {
            AdvancedPsdReader reader = Open("layers.psd");
            AdvancedPsdFrame shown = (AdvancedPsdFrame)reader.LoadFrame(0);
            AdvancedPsdFrame hidden = (AdvancedPsdFrame)reader.LoadFrame(1);
            Assert.True(shown.Visible);
            Assert.False(hidden.Visible);

            // Once set, the caller's value wins over the flag read from the file.
            hidden.Visible = true;
            Assert.True(hidden.Visible);
        }

        [Fact]
        public void TextAndTextBoxComeFromTheTypeToolData()
        {
            AdvancedPsdReader reader = Open("layers.psd");
            AdvancedPsdTextFrame red = (AdvancedPsdTextFrame)reader.LoadFrame(5);
            AdvancedPsdTextFrame blue = (AdvancedPsdTextFrame)reader.LoadFrame(6);

            Assert.Equal("Hello world", red.Text);
            // FromLTRB(11, 22, 111, 62) is a box at x 11, y 22, 100 wide and 40 high.
            Assert.Equal(RectangleF.FromLTRB(11, 22, 111, 62), red.TextBox);
            Assert.Equal("Café (menu)", blue.Text);
            // A text layer with no box in its data is expected to give RectangleF.Empty, not
            // throw.
            Assert.Equal(RectangleF.Empty, blue.TextBox);
        }

        [Fact]
        public void FontColorAndBrushComeFromTheFirstStyleRun()
        {
            AdvancedPsdReader reader = Open("layers.psd");
            AdvancedPsdTextFrame red = (AdvancedPsdTextFrame)reader.LoadFrame(5);
            AdvancedPsdTextFrame blue = (AdvancedPsdTextFrame)reader.LoadFrame(6);

            Assert.Equal("ArialMT", red.Font.Name);
            Assert.Equal(24f, red.Font.Size);
            // Color and TextBrush.Color are checked separately because a brush colour is read
            // through its own path.
            AssertColor(red.Color, 255, 255, 0, 0);
            AssertColor(red.TextBrush.Color, 255, 255, 0, 0);
            Assert.Equal("TimesNewRomanPSMT", blue.Font.Name);
            Assert.Equal(18f, blue.Font.Size);
            AssertColor(blue.Color, 255, 0, 64, 255);
        }

        [Fact]
        public void ParagraphComesFromTheFirstParagraphRun()
        {
            AdvancedPsdReader reader = Open("layers.psd");
            AdvancedPsdTextFrame red = (AdvancedPsdTextFrame)reader.LoadFrame(5);
            AdvancedPsdTextFrame blue = (AdvancedPsdTextFrame)reader.LoadFrame(6);

            Assert.Equal(PsdTextJustification.Center, red.Justification);
            Assert.Equal(PsdTextJustification.Right, blue.Justification);
            Assert.Equal(new[] { 5, 10, 15, 3, 7 }, new[] { red.FirstLineIndent, red.LeftIndent, red.RightIndent,
                red.SpaceBeforeParagraph, red.SpaceAfterParagraph });

            // An undefined enum value must throw ArgumentException and leave the previous
            // justification in place.
            Assert.Throws<ArgumentException>(() => red.Justification = (PsdTextJustification)7);
            Assert.Equal(PsdTextJustification.Center, red.Justification);
        }

        [Fact]
        public void MetadataComesFromTheImageResources()
        {
            AdvancedPsdReader reader = Open("layers.psd");
            Assert.Equal("Dalrivex", reader.Exif[0x010F]);
            Assert.Equal(6, reader.Exif[0x0112]);
            // The rational is compared exactly with 1 / 250.0, which is 0.004, so it must come
            // back as that double.
            Assert.Equal(1 / 250.0, reader.Exif[0x829A]);
            Assert.Equal("Sunset", reader.Iptc[5]);
            // A repeated dataset comes back as all its values in file order, not just the last
            // one.
            Assert.Equal(new[] { "beach", "sea" }, reader.Iptc[25]);
            Assert.False(reader.Iptc.ContainsKey(90));
            // Resources missing from the file are expected to be null rather than empty.
            Assert.Null(reader.Xmp);
            Assert.Null(reader.AdobeResources);

            reader.Close();
            Assert.Null(reader.Exif);
            Assert.Null(reader.Iptc);

            // A file with no metadata resources gives null dictionaries.
            AdvancedPsdReader plain = Open("plain.psd");
            Assert.Null(plain.Exif);
            Assert.Null(plain.Iptc);
        }

        [Fact]
        public void FramesBuiltInCodeKeepWhatIsSet()
        {
            Bitmap bitmap = new Bitmap(4, 3, PixelFormat.Format24bppRgb);
            AdvancedPsdFrame frame = new AdvancedPsdFrame(bitmap);
            // A frame wrapped around a bitmap starts visible; only a hidden flag read from a file
            // makes it start hidden.
            Assert.True(frame.Visible);
            frame.Visible = false;
            Assert.False(frame.Visible);
            Assert.Equal(PsdFrameType.Raster, new AdvancedPsdFrame().Type);

            AdvancedPsdTextFrame text = new AdvancedPsdTextFrame(bitmap);
            Assert.Equal("", text.Text);
            // The default text colour is opaque black, with alpha 255.
            AssertColor(text.Color, 255, 0, 0, 0);
            Assert.NotNull(text.Font.Name);
            Assert.True(text.Visible);
            Assert.Equal(RectangleF.Empty, text.TextBox);
            Assert.Equal(PsdTextJustification.Left, text.Justification);
            Assert.Equal(new[] { 0, 0, 0, 0, 0 }, new[] { text.FirstLineIndent, text.LeftIndent, text.RightIndent,
                text.SpaceBeforeParagraph, text.SpaceAfterParagraph });

            AdvancedPsdTextFrame built = new AdvancedPsdTextFrame();
            Assert.Equal(PsdTextJustification.Left, built.Justification);
            built.Text = "Title";
            built.TextBox = new RectangleF(1, 2, 3, 4);
            built.Font = new Font("Verdana", 9f);
            built.Color = new RgbColor(128, 10, 20, 30);
            built.Justification = PsdTextJustification.All;
            built.FirstLineIndent = 1;
            built.LeftIndent = 2;
            built.RightIndent = 3;
            built.SpaceBeforeParagraph = 4;
            built.SpaceAfterParagraph = 5;
            Assert.Equal("Title", built.Text);
            Assert.Equal(new RectangleF(1, 2, 3, 4), built.TextBox);
            Assert.Equal("Verdana", built.Font.Name);
            AssertColor(built.Color, 128, 10, 20, 30);
            // Color keeps alpha 128 as set, but the brush is expected to come back with alpha 255
            // and the same red, green and blue.
            AssertColor(built.TextBrush.Color, 255, 10, 20, 30);
            Assert.Equal(PsdTextJustification.All, built.Justification);
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, new[] { built.FirstLineIndent, built.LeftIndent, built.RightIndent,
                built.SpaceBeforeParagraph, built.SpaceAfterParagraph });
            Assert.Equal(PsdFrameType.Text, built.Type);
        }

        [Fact]
        public void CloneGivesANewUnopenedReader()
        {
            AdvancedPsdReader reader = Open("layers.psd");
            // Clone is expected to copy no file state: no frames, zero size, and a codec priority
            // of 1.
            AdvancedPsdReader clone = (AdvancedPsdReader)reader.Clone();

            Assert.NotSame(reader, clone);
            Assert.Equal(0, clone.FrameCount);
            Assert.Equal(0, clone.Width);
            Assert.Equal(1, clone.CodecPriority);
        }

        [Fact]
        public void ModuleShutDownAndDisposeRunCleanly()
        {
            new AdvancedPsdFrame().DisposeFrame();
            AdvancedPsdLibraryModule.ShutDown();
            // The second ShutDown checks that repeating it does not throw.
            AdvancedPsdLibraryModule.ShutDown();
            new AdvancedPsdTextFrame().DisposeTextFrame();
            new AdvancedPsdLibraryModule().DisposeModule();
            // Each call passes as long as it returns without an exception; nothing else is
            // asserted.
            Open("plain.psd").DisposeReader();
        }
    }
}
