/*
 * Works out an image file's format from its leading bytes and maps an ImageFormat to a file
 * extension through the installed GDI+ encoders. It also turns a COM IPictureDisp bitmap into a
 * System.Drawing image. GetImageFormat opens the file and hands the reader to GetFormat, which
 * compares the bytes read so far with every known signature after each byte.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace GalroRia.CcssVm.HttpHelper
{
    internal static class ImageHelper
    {
        /// <summary>
        /// Also used as a prefix test in GetImageFormat, so only the unrecognised-format error is
        /// raised again under the "path" parameter name.
        /// </summary>
        const string errorMessage = "Could not recognise image format.";

        /// <summary>
        /// Signatures differ in length, and GetFormat reads as many bytes as the longest one needs.
        /// </summary>
        private static Dictionary<byte[], ImageFormat> imageFormatDecoders = new Dictionary<byte[], ImageFormat>()
        {
            { new byte[]{ 0x42, 0x4D }, ImageFormat.Bmp },
            { new byte[]{ 0x47, 0x49, 0x46, 0x38, 0x37, 0x61 }, ImageFormat.Gif },
            { new byte[]{ 0x47, 0x49, 0x46, 0x38, 0x39, 0x61 }, ImageFormat.Gif },
            { new byte[]{ 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, ImageFormat.Png },
            { new byte[]{ 0xff, 0xd8 }, ImageFormat.Jpeg },
        };

        internal static ImageFormat GetImageFormat(string path)
        {
            using (BinaryReader binaryReader = new BinaryReader(File.OpenRead(path)))
            {
                try
                {
                    return GetFormat(binaryReader);
                }
                catch (ArgumentException e)
                {
                    // Wraps the format error with "path" as the parameter name and the original
                    // exception as the inner one; any other ArgumentException is thrown again.
                    if (e.Message.StartsWith(errorMessage))
                        throw new ArgumentException(errorMessage, "path", e);
                    else
                        throw e;
                }
            }
        }

        /// <summary>
        /// Takes the first encoder whose FormatID matches, then the first non-empty ';'-separated
        /// pattern from that encoder. It strips '*' from both ends and lowercases the result, so a
        /// list "*.BMP;*.DIB" gives ".bmp".
        /// </summary>
        internal static string FileExtension(this ImageFormat format)
        {
            string result = ImageCodecInfo.GetImageEncoders().FirstOrDefault(x =>
                                                                        x.FormatID == format.Guid)
                                                                            .FilenameExtension
                                                                                .Split(new char[] { ';' },
                                                                                StringSplitOptions.RemoveEmptyEntries)
                                                                                    .FirstOrDefault();

            return result.Trim(new char[] { '*' }).ToLower();
        }


        #region Convert image to bitmap

        //https://msdn.microsoft.com/en-us/library/ms644877
        const short _PictureTypeBitmap = 1;

        /// <summary>
        /// Returns null for a null picture or for any picture type other than bitmap; a bitmap is
        /// rebuilt from its GDI handle and palette.
        /// </summary>
        public static System.Drawing.Image PictureDispToImage(stdole.IPictureDisp pictureDisp)
        {
            Image image = null;
            // The type of image building depends on how the image was created.
            if (pictureDisp != null)
            {
                if (pictureDisp.Type == _PictureTypeBitmap)
                {
                    IntPtr hPalette = new IntPtr(pictureDisp.hPal);
                    IntPtr hBitmap = new IntPtr(pictureDisp.Handle);

                    // Create a new bitmap and save it to the stream:
                    image = Image.FromHbitmap(hBitmap, hPalette);
                }
            }

            return image;
        }
        #endregion

        private static ImageFormat GetFormat(BinaryReader binaryReader)
        {
            // Length of the longest signature, which is the most bytes ever read.
            int maxMagicBytesLength = imageFormatDecoders.Keys.OrderByDescending(x => x.Length).First().Length;

            byte[] magicBytes = new byte[maxMagicBytesLength];

            for (int i = 0; i < maxMagicBytesLength; i += 1)
            {
                // Unread positions stay zero, so a two-byte signature can already match after two
                // bytes and return early. A file shorter than needed makes ReadByte throw
                // EndOfStreamException, which GetImageFormat does not catch.
                magicBytes[i] = binaryReader.ReadByte();

                foreach (var kvPair in imageFormatDecoders)
                {
                    if (StartsWith(magicBytes, kvPair.Key))
                    {
                        return kvPair.Value;
                    }
                }
            }

            throw new ArgumentException(errorMessage, "binaryReader");
        }

        /// <summary>
        /// True when the first thatBytes.Length bytes match. thisBytes must be at least that long,
        /// which the buffer sized to the longest signature ensures.
        /// </summary>
        private static bool StartsWith(this byte[] thisBytes, byte[] thatBytes)
        {
            for (int i = 0; i < thatBytes.Length; i += 1)
            {
                if (thisBytes[i] != thatBytes[i])
                {
                    return false;
                }
            }
            return true;
        }

    }
}
