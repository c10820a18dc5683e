/*
 * Prints a PSD file's size, its layers as frames, and its Exif and IPTC metadata to standard
 * output, with errors going to standard error. Main opens an AdvancedPsdReader and walks every
 * frame by index, printing the text properties of text frames. It then hands each metadata
 * dictionary to Print. Exit codes are 0 on success, 1 when the file can't be opened and 2 for
 * wrong usage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dalrivex.GraphicsMill;
using Dalrivex.GraphicsMill.Codecs;

/// <summary>
/// PsdInfo FILE.psd: prints the document's size, its frames and its metadata.
/// </summary>
internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: PsdInfo FILE.psd");
            return 2;
        }

        AdvancedPsdReader reader = new AdvancedPsdReader();
        // Open closes the file itself when it refuses it, so this error path has nothing to
        // dispose; the using below starts only once the file is open.
        try
        {
            reader.Open(args[0]);
        }
        catch (Exception e) when (e is FormatException || e is IOException || e is UnauthorizedAccessException)
        {
            Console.Error.WriteLine("PsdInfo: " + args[0] + ": " + e.Message);
            return 1;
        }

        using (reader)
        {
            Console.WriteLine("Width: " + reader.Width);
            Console.WriteLine("Height: " + reader.Height);
            Console.WriteLine("Frames: " + reader.FrameCount);
            for (int i = 0; i < reader.FrameCount; i++)
            {
                // The reader returns an AdvancedPsdFrame, or a text frame for a layer with type
                // tool data.
                AdvancedPsdFrame frame = (AdvancedPsdFrame)reader.LoadFrame(i);
                Console.WriteLine("Frame " + i + ": " + frame.Type + ", " + (frame.Visible ? "visible" : "hidden"));

                AdvancedPsdTextFrame text = frame as AdvancedPsdTextFrame;
                if (text != null)
                {
                    Console.WriteLine("  Text: " + text.Text);
                    Console.WriteLine("  Text box: " + text.TextBox);
                    Console.WriteLine("  Font: " + text.Font.Name + " " + text.Font.Size);
                    // Channels come from the file's 0 to 1 values times 255, rounded: 0.5 gives
                    // 128.
                    Console.WriteLine("  Color: " + Describe((RgbColor)text.Color));
                    Console.WriteLine("  Brush: " + Describe((RgbColor)text.TextBrush.Color));
                    Console.WriteLine("  Justification: " + text.Justification);
                    Console.WriteLine("  Indents: first line " + text.FirstLineIndent + ", left " + text.LeftIndent + ", right " + text.RightIndent);
                    Console.WriteLine("  Space before " + text.SpaceBeforeParagraph + ", after " + text.SpaceAfterParagraph);
                }
            }

            Print("Exif", reader.Exif, "0x{0:X4}");
            Print("IPTC", reader.Iptc, "2:{0}");
        }

        return 0;
    }

    private static string Describe(RgbColor color)
    {
        return "A " + color.A + ", R " + color.R + ", G " + color.G + ", B " + color.B;
    }

    private static void Print(string title, Dictionary<int, object> entries, string keyFormat)
    {
        // A null dictionary means the file has no such resource, so it prints "none".
        Console.WriteLine(title + ": " + (entries == null ? "none" : entries.Count + " entries"));
        if (entries == null)
            return;

        foreach (KeyValuePair<int, object> entry in entries)
        {
            object value = entry.Value;
            // Repeated IPTC datasets arrive as string[] and are joined; raw byte values print as
            // hex.
            if (value is string[])
                value = string.Join(", ", (string[])value);
            else if (value is byte[])
                value = Convert.ToHexString((byte[])value);
            // With these formats, Exif tag 271 prints as 0x010F and IPTC dataset 25 as 2:25.
            Console.WriteLine("  " + string.Format(keyFormat, entry.Key) + ": " + value);
        }
    }
}
