// Stand-in for the EXIF library behind Photo_Exif_Editor.Etc_1.Exif_Lib, which no registry here
// serves: reads and writes DateTimeOriginal in a JPEG's APP1 "Exif" segment. Only the members that
// MainWindow uses. Every other byte of the file is written unchanged: nothing already in the TIFF
// block moves, so its offsets stay valid, and what changes is appended at its end.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Photo_Exif_Editor.Etc_1.Exif_Lib
{
    /// <summary>
    /// The value of each tag is its number in the Exif IFD.
    /// </summary>
    public enum ExifTag { DateTimeOriginal = 0x9003 }

    public enum ExifDateFormat { DateAndTime }

    public class ExifData
    {
        const int ExifIfdPointer = 0x8769;
        const string DateFormat = "yyyy:MM:dd HH:mm:ss";
        static readonly byte[] ExifHeader = Encoding.ASCII.GetBytes("Exif\0\0");

        byte[] jpeg;
        /// <summary>
        /// Where the APP1 Exif segment starts and ends in the file; equal where the file has none
        /// and a new one goes in.
        /// </summary>
        int segmentStart, segmentEnd;
        /// <summary>
        /// The TIFF block of the segment: header, IFDs and their values.
        /// </summary>
        byte[] tiff;
        bool littleEndian;

        public ExifData(string fileName)
        {
            jpeg = File.ReadAllBytes(fileName);
            if (jpeg.Length < 4 || jpeg[0] != 0xFF || jpeg[1] != 0xD8)
                throw new InvalidDataException("Not a JPEG file: " + fileName);

            // A new segment goes after SOI and any APP0 (JFIF) right behind it.
            segmentStart = segmentEnd = 2;
            int pos = 2;
            while (pos + 4 <= jpeg.Length && jpeg[pos] == 0xFF && jpeg[pos + 1] != 0xDA)
            {
                int end = pos + 2 + (jpeg[pos + 2] << 8 | jpeg[pos + 3]);
                if (jpeg[pos + 1] == 0xE1 && end - pos > 18 && StartsWith(jpeg, pos + 4, ExifHeader))
                {
                    segmentStart = pos;
                    segmentEnd = end;
                    tiff = new byte[end - pos - 10];
                    Array.Copy(jpeg, pos + 10, tiff, 0, tiff.Length);
                    break;
                }
                if (jpeg[pos + 1] == 0xE0 && segmentStart == pos)
                    segmentStart = segmentEnd = end;
                pos = end;
            }

            // Without EXIF: a little-endian TIFF header and an empty IFD0 at offset 8.
            if (tiff == null)
                tiff = new byte[] { (byte)'I', (byte)'I', 42, 0, 8, 0, 0, 0, 0, 0, 0, 0, 0, 0 };
            if (tiff[0] != tiff[1] || (tiff[0] != 'I' && tiff[0] != 'M'))
                throw new InvalidDataException("Unknown TIFF byte order in " + fileName);
            littleEndian = tiff[0] == 'I';
        }

        public bool GetTagValue(ExifTag tag, out DateTime value, ExifDateFormat format)
        {
            value = DateTime.MinValue;
            int entry = FindEntry(ExifIfd(), (uint)tag);
            if (entry < 0)
                return false;

            int count = (int)Get(tiff, entry + 4, 4);
            int at = count > 4 ? (int)Get(tiff, entry + 8, 4) : entry + 8;
            string text = Encoding.ASCII.GetString(tiff, at, count).TrimEnd('\0');
            return DateTime.TryParseExact(text, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out value);
        }

        public void SetTagValue(ExifTag tag, DateTime value, ExifDateFormat format)
        {
            byte[] text = Encoding.ASCII.GetBytes(value.ToString(DateFormat, CultureInfo.InvariantCulture) + "\0");
            int exifIfd = ExifIfd();
            int entry = FindEntry(exifIfd, (uint)tag);

            // An ASCII value of the same length is overwritten where it stands.
            if (entry >= 0 && Get(tiff, entry + 2, 2) == 2 && Get(tiff, entry + 4, 4) == text.Length)
            {
                text.CopyTo(tiff, (int)Get(tiff, entry + 8, 4));
                return;
            }

            // Otherwise the Exif IFD is copied to the end with the new entry, and IFD0 is pointed at it.
            // Where IFD0 has no pointer, IFD0 is copied with one and the header is pointed at it.
            int newExifIfd = CopyIfdWithEntry(exifIfd, (uint)tag, 2, (uint)text.Length, (uint)Append(text));
            int pointer = FindEntry(Ifd0(), ExifIfdPointer);
            int target = pointer >= 0 ? pointer + 8 : 4;
            uint offset = pointer >= 0 ? (uint)newExifIfd : (uint)CopyIfdWithEntry(Ifd0(), ExifIfdPointer, 4, 1, (uint)newExifIfd);
            Put(tiff, target, offset, 4);
        }

        public void Save(string fileName)
        {
            int length = 2 + ExifHeader.Length + tiff.Length;
            if (length > 0xFFFF)
                throw new InvalidDataException("The EXIF segment is too large for a JPEG: " + fileName);

            using (MemoryStream stream = new MemoryStream())
            {
                stream.Write(jpeg, 0, segmentStart);
                stream.Write(new byte[] { 0xFF, 0xE1, (byte)(length >> 8), (byte)length }, 0, 4);
                stream.Write(ExifHeader, 0, ExifHeader.Length);
                stream.Write(tiff, 0, tiff.Length);
                stream.Write(jpeg, segmentEnd, jpeg.Length - segmentEnd);
                File.WriteAllBytes(fileName, stream.ToArray());
            }
        }

        int Ifd0()
        {
            return (int)Get(tiff, 4, 4);
        }

        /// <summary>
        /// The offset of the Exif IFD, or -1 where IFD0 has no pointer to one.
        /// </summary>
        int ExifIfd()
        {
            int pointer = FindEntry(Ifd0(), ExifIfdPointer);
            return pointer < 0 ? -1 : (int)Get(tiff, pointer + 8, 4);
        }

        /// <summary>
        /// The offset of the tag's 12-byte entry in the IFD, or -1 where it has none.
        /// </summary>
        int FindEntry(int ifd, uint tag)
        {
            for (int i = 0; ifd >= 0 && i < Get(tiff, ifd, 2); i++)
                if (Get(tiff, ifd + 2 + 12 * i, 2) == tag)
                    return ifd + 2 + 12 * i;
            return -1;
        }

        /// <summary>
        /// Appends a copy of the IFD (none where ifd is -1) with the tag's entry set, its entries in
        /// tag order, and returns its offset.
        /// </summary>
        int CopyIfdWithEntry(int ifd, uint tag, uint type, uint count, uint value)
        {
            int n = ifd < 0 ? 0 : (int)Get(tiff, ifd, 2);
            SortedDictionary<uint, byte[]> entries = new SortedDictionary<uint, byte[]>();
            for (int i = 0; i < n; i++)
            {
                byte[] old = new byte[12];
                Array.Copy(tiff, ifd + 2 + 12 * i, old, 0, 12);
                entries[Get(old, 0, 2)] = old;
            }

            byte[] entry = new byte[12];
            Put(entry, 0, tag, 2);
            Put(entry, 2, type, 2);
            Put(entry, 4, count, 4);
            Put(entry, 8, value, 4);
            entries[tag] = entry;

            byte[] copy = new byte[2 + 12 * entries.Count + 4];
            Put(copy, 0, (uint)entries.Count, 2);
            int at = 2;
            foreach (byte[] e in entries.Values)
            {
                e.CopyTo(copy, at);
                at += 12;
            }
            Put(copy, at, ifd < 0 ? 0 : Get(tiff, ifd + 2 + 12 * n, 4), 4);
            return Append(copy);
        }

        /// <summary>
        /// Appends the bytes to the TIFF block at an even offset and returns that offset.
        /// </summary>
        int Append(byte[] bytes)
        {
            int at = tiff.Length + tiff.Length % 2;
            Array.Resize(ref tiff, at + bytes.Length);
            bytes.CopyTo(tiff, at);
            return at;
        }

        uint Get(byte[] buffer, int pos, int size)
        {
            uint value = 0;
            for (int i = 0; i < size; i++)
                value |= (uint)buffer[pos + i] << 8 * (littleEndian ? i : size - 1 - i);
            return value;
        }

        void Put(byte[] buffer, int pos, uint value, int size)
        {
            for (int i = 0; i < size; i++)
                buffer[pos + i] = (byte)(value >> 8 * (littleEndian ? i : size - 1 - i));
        }

        static bool StartsWith(byte[] buffer, int pos, byte[] prefix)
        {
            for (int i = 0; i < prefix.Length; i++)
                if (buffer[pos + i] != prefix[i])
                    return false;
            return true;
        }
    }
}
