// Replacement for ExifLibrary, the outside EXIF reader that Picture Map calls and that no package
// registry serves. It is this project's own small reader, written from its callers (MainPage,
// PictureItems and Pict) and holding only the members they use. Plain C# that builds both into the
// Windows Phone OS 7.1 app and into the test project.
using System;
using System.IO;
using System.Text;

namespace ExifLibrary
{
    /// <summary>
    /// The EXIF orientation tag. TopLeft is upright; Pict turns TopRight by 90°, BottomRight by
    /// 180° and BottomLeft by 270°. Undefined means the photo has no orientation tag.
    /// </summary>
    public enum ExifOrientation
    {
        Undefined = 0,
        TopLeft = 1,
        BottomRight = 3,
        TopRight = 6,
        BottomLeft = 8
    }

    public enum ExifGpsLatitudeRef { Unknown, North, South }

    public enum ExifGpsLongitudeRef { Unknown, East, West }

    /// <summary>
    /// What ExifReader found in one JPEG. The phone's settings serialize it with the PictureItems
    /// that hold it, so its constructor and members stay public.
    /// </summary>
    public class JpegInfo
    {
        /// <summary>Degrees, minutes and seconds; all zero when the photo has no GPS data.</summary>
        public double[] GpsLatitude = new double[3];
        public double[] GpsLongitude = new double[3];
        public ExifGpsLatitudeRef GpsLatitudeRef;
        public ExifGpsLongitudeRef GpsLongitudeRef;
        public ExifOrientation Orientation;
        public string Artist = "", Copyright = "", DateTime = "", Description = "";
        public string Make = "", Model = "", Software = "", UserComment = "";
        public double ExposureTime, FNumber, XResolution, YResolution;
        public ushort Flash, ResolutionUnit;
        /// <summary>From the JPEG frame header.</summary>
        public int Width, Height;
        public bool IsColor;
        /// <summary>The length of the stream read.</summary>
        public long FileSize;
        /// <summary>The IFD1 thumbnail: its offset from the start of the TIFF header, and its length.</summary>
        public int ThumbnailOffset, ThumbnailSize;
        /// <summary>True when the stream starts as a JPEG does.</summary>
        public bool IsValid;
        public TimeSpan LoadTime;
    }

    public class ExifReader
    {
        public JpegInfo info = new JpegInfo();

        private const int Main = 0, Thumbnail = 1, Gps = 2;
        // Bytes per value of each TIFF field type, by type number.
        private static readonly int[] TypeSizes = { 0, 1, 1, 2, 4, 8, 1, 1, 2, 4, 8, 4, 8 };

        private byte[] tiff;
        private bool littleEndian;

        /// <summary>
        /// Reads the JPEG at once. A stream that is not a JPEG, or holds no EXIF, leaves the fields
        /// empty; nothing is thrown, as the callers have no catch.
        /// </summary>
        public ExifReader(Stream stream)
        {
            DateTime start = DateTime.Now;
            try
            {
                info.FileSize = stream.Length;
                ReadSegments(stream);
            }
            catch (Exception)
            {
            }
            info.LoadTime = DateTime.Now - start;
        }

        // Walks the JPEG markers up to the frame header, which comes after the EXIF segment.
        private void ReadSegments(Stream stream)
        {
            if (stream.ReadByte() != 0xFF || stream.ReadByte() != 0xD8)
                return;
            info.IsValid = true;
            while (stream.ReadByte() == 0xFF)
            {
                int marker = stream.ReadByte();
                while (marker == 0xFF)
                    marker = stream.ReadByte();
                if (marker < 0 || marker == 0xD9 || marker == 0xDA)
                    return;
                int length = (stream.ReadByte() << 8 | stream.ReadByte()) - 2;
                bool frame = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                if (marker != 0xE1 && !frame)
                {
                    stream.Seek(length, SeekOrigin.Current);
                    continue;
                }
                byte[] data = ReadBytes(stream, length);
                if (frame)
                {
                    info.Height = data[1] << 8 | data[2];
                    info.Width = data[3] << 8 | data[4];
                    info.IsColor = data[5] >= 3;
                    return;
                }
                if (Encoding.UTF8.GetString(data, 0, 4) == "Exif" && tiff == null)
                {
                    tiff = new byte[length - 6];
                    Array.Copy(data, 6, tiff, 0, tiff.Length);
                    littleEndian = tiff[0] == 'I';
                    int next = ReadDirectory((int)UInt32(4), Main);
                    if (next != 0)
                        ReadDirectory(next, Thumbnail);
                }
            }
        }

        private static byte[] ReadBytes(Stream stream, int count)
        {
            byte[] data = new byte[count];
            int read = 0, n;
            while (read < count && (n = stream.Read(data, read, count - read)) > 0)
                read += n;
            return data;
        }

        // Hands each entry of the directory at offset to ReadTag; returns the next directory's offset.
        private int ReadDirectory(int offset, int directory)
        {
            int count = UInt16(offset);
            for (int i = 0; i < count; i++)
            {
                int entry = offset + 2 + i * 12;
                ReadTag(directory, UInt16(entry), entry);
            }
            return (int)UInt32(offset + 2 + count * 12);
        }

        private void ReadTag(int directory, int tag, int entry)
        {
            if (directory == Thumbnail)
            {
                if (tag == 0x0201)
                    info.ThumbnailOffset = (int)Number(entry);
                else if (tag == 0x0202)
                    info.ThumbnailSize = (int)Number(entry);
                return;
            }
            if (directory == Gps)
            {
                switch (tag)
                {
                    case 1:
                        string lat = Text(entry);
                        info.GpsLatitudeRef = lat == "N" ? ExifGpsLatitudeRef.North : lat == "S" ? ExifGpsLatitudeRef.South : ExifGpsLatitudeRef.Unknown;
                        break;
                    case 2: info.GpsLatitude = Rationals(entry, 3); break;
                    case 3:
                        string lon = Text(entry);
                        info.GpsLongitudeRef = lon == "E" ? ExifGpsLongitudeRef.East : lon == "W" ? ExifGpsLongitudeRef.West : ExifGpsLongitudeRef.Unknown;
                        break;
                    case 4: info.GpsLongitude = Rationals(entry, 3); break;
                }
                return;
            }
            // IFD0 and the Exif directory share one set of tag numbers.
            switch (tag)
            {
                case 0x8769: ReadDirectory((int)Number(entry), Main); break;
                case 0x8825: ReadDirectory((int)Number(entry), Gps); break;
                case 0x010E: info.Description = Text(entry); break;
                case 0x010F: info.Make = Text(entry); break;
                case 0x0110: info.Model = Text(entry); break;
                // Orientations without a member (the mirrored ones) stay Undefined, as the phone's
                // settings can't store an enum value that has no name; Pict shows both unturned.
                case 0x0112:
                    int orientation = (int)Number(entry);
                    if (Enum.IsDefined(typeof(ExifOrientation), orientation))
                        info.Orientation = (ExifOrientation)orientation;
                    break;
                case 0x011A: info.XResolution = Rationals(entry, 1)[0]; break;
                case 0x011B: info.YResolution = Rationals(entry, 1)[0]; break;
                case 0x0128: info.ResolutionUnit = (ushort)Number(entry); break;
                case 0x0131: info.Software = Text(entry); break;
                case 0x0132: info.DateTime = Text(entry); break;
                case 0x013B: info.Artist = Text(entry); break;
                case 0x8298: info.Copyright = Text(entry); break;
                case 0x829A: info.ExposureTime = Rationals(entry, 1)[0]; break;
                case 0x829D: info.FNumber = Rationals(entry, 1)[0]; break;
                case 0x9209: info.Flash = (ushort)Number(entry); break;
                // The comment's first 8 bytes name its character code.
                case 0x9286: info.UserComment = Text(entry, 8); break;
            }
        }

        // Where an entry's value lies: in the entry itself when it fits in 4 bytes, else at its offset.
        private int ValueOffset(int entry)
        {
            int type = UInt16(entry + 2);
            long size = UInt32(entry + 4) * (type < TypeSizes.Length ? TypeSizes[type] : 1);
            return size <= 4 ? entry + 8 : (int)UInt32(entry + 8);
        }

        private uint Number(int entry)
        {
            return UInt16(entry + 2) == 3 ? (uint)UInt16(ValueOffset(entry)) : UInt32(ValueOffset(entry));
        }

        private double[] Rationals(int entry, int count)
        {
            double[] values = new double[count];
            int offset = ValueOffset(entry);
            for (int i = 0; i < count; i++)
            {
                uint denominator = UInt32(offset + i * 8 + 4);
                values[i] = denominator == 0 ? 0 : (double)UInt32(offset + i * 8) / denominator;
            }
            return values;
        }

        private string Text(int entry, int skip = 0)
        {
            int offset = ValueOffset(entry);
            Encoding encoding = Encoding.UTF8;
            if (skip > 0 && Encoding.UTF8.GetString(tiff, offset, 7) == "UNICODE")
                encoding = littleEndian ? Encoding.Unicode : Encoding.BigEndianUnicode;
            return encoding.GetString(tiff, offset + skip, (int)UInt32(entry + 4) - skip).TrimEnd('\0', ' ');
        }

        private int UInt16(int offset)
        {
            return littleEndian ? tiff[offset] | tiff[offset + 1] << 8 : tiff[offset] << 8 | tiff[offset + 1];
        }

        private uint UInt32(int offset)
        {
            return littleEndian ? (uint)(UInt16(offset) | UInt16(offset + 2) << 16) : (uint)(UInt16(offset) << 16 | UInt16(offset + 2));
        }
    }
}
