// Stand-in for the file writers of InteropPM, the native imaging core of the program: JPEG, TIFF
// (8/16-bit and 32-bit float), BMP and Radiance .hdr writers with their metadata (EXIF, ICC
// profile, IPTC, tone mapping settings), the IPTC keyword record and the ICC profile name.
// JPEG and BMP are encoded by System.Drawing, TIFF by BitMiracle.LibTiff.NET.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using BitMiracle.LibTiff.Classic;

namespace AldeFen
{
	public static unsafe partial class InteropPM
	{
		#region File writers
		/// <summary>
		/// Writes RGB (or grey) rows as a JPEG file with the ICC profile, EXIF and IPTC data.
		/// infos is the save layout of PhotoImage: w, h, spp, bps, dpi, dpi, ICC length, a flag
		/// set when 16-bit samples are written at 8 bits, and the orientation at index 10.
		/// rowStride counts samples. Returns 1 when written, -1 when the file cannot be written.
		/// </summary>
		public static int WriteJpeg(string fileName, int quality, int* infos, int rowStride, byte* profileBuf,
			int* exifBuffer, int* gpsBuffer, int iptcLen, byte* iptcBuf, byte* imageBuffer)
		{
			bool from16 = infos[3] == 16 || infos[7] == 1;
			MemoryStream encoded = new MemoryStream();
			using (Bitmap bitmap = RowsToBitmap(infos[0], infos[1], rowStride, infos[2], from16, imageBuffer))
			{
				EncoderParameters parameters = new EncoderParameters(1);
				parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
				foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders())
					if (codec.FormatID == ImageFormat.Jpeg.Guid)
						bitmap.Save(encoded, codec, parameters);
			}
			byte[] jpeg = encoded.ToArray();

			// The APP segments go after SOI and the JFIF APP0 segment, whose density becomes the dpi.
			int at = 2;
			if (jpeg[2] == 0xFF && jpeg[3] == 0xE0)
			{
				at = 4 + ((jpeg[4] << 8) | jpeg[5]);
				jpeg[13] = 1;
				jpeg[14] = (byte)(infos[4] >> 8);
				jpeg[15] = (byte)infos[4];
				jpeg[16] = (byte)(infos[5] >> 8);
				jpeg[17] = (byte)infos[5];
			}

			try
			{
				using (FileStream file = new FileStream(fileName, FileMode.Create))
				{
					file.Write(jpeg, 0, at);
					WriteJpegSegment(file, 0xE1, Encoding.ASCII.GetBytes("Exif\0\0"), ExifTiff(exifBuffer, infos[10]));
					byte[] profile = NativeToArray(profileBuf, infos[6]);
					int chunks = (profile.Length + 65518) / 65519;
					for (int i = 0; i < chunks; i++)
					{
						byte[] header = Encoding.ASCII.GetBytes("ICC_PROFILE\0\0\0");
						header[12] = (byte)(i + 1);
						header[13] = (byte)chunks;
						byte[] part = new byte[Math.Min(65519, profile.Length - i * 65519)];
						Array.Copy(profile, i * 65519, part, 0, part.Length);
						WriteJpegSegment(file, 0xE2, header, part);
					}
					if (iptcLen > 0)
					{
						// Photoshop image resource 0x0404 (IPTC-NAA), empty name, even length.
						MemoryStream resource = new MemoryStream();
						resource.Write(new byte[] { (byte)'8', (byte)'B', (byte)'I', (byte)'M', 4, 4, 0, 0 }, 0, 8);
						resource.Write(BigEndianBytes(iptcLen), 0, 4);
						resource.Write(NativeToArray(iptcBuf, iptcLen), 0, iptcLen);
						if ((iptcLen & 1) != 0)
							resource.WriteByte(0);
						WriteJpegSegment(file, 0xED, Encoding.ASCII.GetBytes("Photoshop 3.0\0"), resource.ToArray());
					}
					file.Write(jpeg, at, jpeg.Length - at);
				}
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				return -1;
			}
			return 1;
		}

		/// <summary>
		/// Writes RGB (or grey) rows as an uncompressed 8 or 16-bit TIFF file with the ICC profile,
		/// EXIF, IPTC and, for a tone mapped image (tmMethod above 0), the tone mapping method and
		/// its 18 parameters in an XMP packet. dimInfos is the save layout of WriteJpeg; rowStride
		/// counts bytes of the written depth (samples when 16-bit samples are written at 8 bits).
		/// Returns 1 when written, -1 when the file cannot be written.
		/// </summary>
		public static int Buf2Tif(byte* imageBuffer, int* dimInfos, int rowStride, byte* profileBuf, int* exifBuf,
			int* gpsBuf, int iptcLen, byte* iptcBuf, int tmMethod, float* tmParam, string fileName)
		{
			int w = dimInfos[0], h = dimInfos[1], spp = dimInfos[2], bps = dimInfos[3];
			bool from16 = bps == 16 || dimInfos[7] == 1;
			int stride = rowStride / (bps >> 3);
			SortedList<int, byte[]> exif = ExifEntries(exifBuf);
			using (Tiff tiff = Tiff.Open(fileName, "w"))
			{
				if (tiff == null)
					return -1;
				tiff.SetField(TiffTag.IMAGEWIDTH, w);
				tiff.SetField(TiffTag.IMAGELENGTH, h);
				tiff.SetField(TiffTag.BITSPERSAMPLE, bps);
				tiff.SetField(TiffTag.SAMPLESPERPIXEL, spp);
				tiff.SetField(TiffTag.PHOTOMETRIC, spp == 1 ? Photometric.MINISBLACK : Photometric.RGB);
				tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
				tiff.SetField(TiffTag.ROWSPERSTRIP, tiff.DefaultStripSize(0));
				tiff.SetField(TiffTag.XRESOLUTION, (float)dimInfos[4]);
				tiff.SetField(TiffTag.YRESOLUTION, (float)dimInfos[5]);
				tiff.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
				if (dimInfos[10] >= 1 && dimInfos[10] <= 8)
					tiff.SetField(TiffTag.ORIENTATION, dimInfos[10]);
				if (dimInfos[6] > 0)
					tiff.SetField(TiffTag.ICCPROFILE, dimInfos[6], NativeToArray(profileBuf, dimInfos[6]));
				if (iptcLen > 0)
				{
					// RichTIFFIPTC is a LONG array: the IIM data padded to whole 4-byte words.
					int[] words = new int[(iptcLen + 3) / 4];
					Buffer.BlockCopy(NativeToArray(iptcBuf, iptcLen), 0, words, 0, iptcLen);
					tiff.SetField(TiffTag.RICHTIFFIPTC, words.Length, words);
				}
				if (tmMethod > 0)
				{
					StringBuilder values = new StringBuilder();
					for (int i = 0; i < 18; i++)
						values.Append(i == 0 ? "" : " ").Append(tmParam[i].ToString("R", CultureInfo.InvariantCulture));
					byte[] xmp = Encoding.UTF8.GetBytes(string.Format(
						"<?xpacket begin=\"\uFEFF\" id=\"W5M0MpCehiHzreSzNTczkc9d\"?><x:xmpmeta xmlns:x=\"adobe:ns:meta/\">" +
						"<rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\"><rdf:Description rdf:about=\"\" " +
						"xmlns:pmtm=\"urn:quarevel:tonemapping\"><pmtm:Method>{0}</pmtm:Method><pmtm:Parameters>{1}" +
						"</pmtm:Parameters></rdf:Description></rdf:RDF></x:xmpmeta><?xpacket end=\"w\"?>", tmMethod, values));
					tiff.SetField(TiffTag.XMLPACKET, xmp.Length, xmp);
				}
				string model = ExifText(exifBuf, 21, 64), date = ExifText(exifBuf, 37, 19);
				if (model.Length > 0)
					tiff.SetField(TiffTag.MODEL, model);
				if (date.Length > 0)
					tiff.SetField(TiffTag.DATETIME, date);
				if (exif.Count > 0)
					tiff.SetField(TiffTag.EXIFIFD, 0);

				byte[] line = new byte[w * spp * (bps >> 3)];
				for (int y = 0; y < h; y++)
				{
					for (int i = 0; i < w * spp; i++)
					{
						int index = y * stride + i;
						if (bps == 16)
						{
							ushort v = ((ushort*)imageBuffer)[index];
							line[2 * i] = (byte)v;
							line[2 * i + 1] = (byte)(v >> 8);
						}
						else
							line[i] = from16 ? (byte)(((ushort*)imageBuffer)[index] >> 8) : imageBuffer[index];
					}
					if (!tiff.WriteScanline(line, y))
						return -1;
				}
			}
			if (exif.Count > 0)
				AppendExifIfd(fileName, exif);
			return 1;
		}

		/// <summary>
		/// Writes RGB (or grey) rows of 8 or 16-bit samples as a 24-bit (or 8-bit grey) BMP file.
		/// rowStride counts samples. Returns 1 when written, -1 when the file cannot be written.
		/// </summary>
		public static int WriteBmp(string fileName, int w, int h, int rowStride, int spp, int bps, byte* imageBuffer)
		{
			try
			{
				using (FileStream file = new FileStream(fileName, FileMode.Create))
				using (Bitmap bitmap = RowsToBitmap(w, h, rowStride, spp, bps == 16, imageBuffer))
					bitmap.Save(file, ImageFormat.Bmp);
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				return -1;
			}
			return 1;
		}

		/// <summary>
		/// Writes an RGBE buffer as a Radiance .hdr file with run-length encoded scanlines. The
		/// header holds the exposure time, f-number, ISO, focal length, camera model and capture
		/// date of the EXIF layout (where set), the primaries of rgbwCoords (red x, red y, green
		/// x, ..., white y, when red x is positive) and the colour profile name.
		/// Returns 1 when written, -1 when the file cannot be written.
		/// </summary>
		public static int WriteRgbe(string fileName, int w, int h, int* exifBuffer, float* rgbwCoords,
			byte* profileName32, byte* imageBuffer)
		{
			StringBuilder header = new StringBuilder("#?RADIANCE\n");
			if (exifBuffer[0] > 0 && exifBuffer[1] > 0)
				header.AppendFormat("EXPOSURETIME={0}/{1}\n", exifBuffer[0], exifBuffer[1]);
			if (exifBuffer[2] > 0 && exifBuffer[3] > 0)
				header.AppendFormat("FNUMBER={0}/{1}\n", exifBuffer[2], exifBuffer[3]);
			if (exifBuffer[5] > 0)
				header.AppendFormat("ISO={0}\n", exifBuffer[5]);
			if (exifBuffer[10] > 0 && exifBuffer[11] > 0)
				header.AppendFormat("FOCALLENGTH={0}/{1}\n", exifBuffer[10], exifBuffer[11]);
			string model = ExifText(exifBuffer, 21, 64), date = ExifText(exifBuffer, 37, 19);
			if (model.Length > 0)
				header.AppendFormat("CAMERA={0}\n", model);
			if (date.Length > 0)
				header.AppendFormat("CAPDATE={0}\n", date);
			if (rgbwCoords[0] > 0)
			{
				header.Append("PRIMARIES=");
				for (int i = 0; i < 8; i++)
					header.Append(rgbwCoords[i].ToString("0.0000", CultureInfo.InvariantCulture)).Append(i < 7 ? " " : "\n");
			}
			string profile = ExifText((int*)profileName32, 0, 32);
			if (profile.Length > 0)
				header.AppendFormat("PROFILE={0}\n", profile);
			header.AppendFormat("FORMAT=32-bit_rle_rgbe\n\n-Y {0} +X {1}\n", h, w);

			try
			{
				using (BufferedStream file = new BufferedStream(new FileStream(fileName, FileMode.Create)))
				{
					byte[] text = Encoding.ASCII.GetBytes(header.ToString());
					file.Write(text, 0, text.Length);
					byte[] values = new byte[w];
					for (int y = 0; y < h; y++)
					{
						byte* row = imageBuffer + (long)y * w * 4;
						if (w < 8 || w > 32767)
						{
							for (int i = 0; i < w * 4; i++)
								file.WriteByte(row[i]);
							continue;
						}
						file.WriteByte(2);
						file.WriteByte(2);
						file.WriteByte((byte)(w >> 8));
						file.WriteByte((byte)w);
						for (int c = 0; c < 4; c++)
						{
							for (int x = 0; x < w; x++)
								values[x] = row[4 * x + c];
							WriteRleComponent(file, values);
						}
					}
				}
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				return -1;
			}
			return 1;
		}

		/// <summary>
		/// Writes an RGBE buffer as an RGB TIFF file of 32-bit floats.
		/// Returns 1 when written, -1 when the file cannot be written.
		/// </summary>
		public static int WriteFloatingPointTiff(string fileName, int w, int h, byte* imageBuffer)
		{
			using (Tiff tiff = Tiff.Open(fileName, "w"))
			{
				if (tiff == null)
					return -1;
				tiff.SetField(TiffTag.IMAGEWIDTH, w);
				tiff.SetField(TiffTag.IMAGELENGTH, h);
				tiff.SetField(TiffTag.BITSPERSAMPLE, 32);
				tiff.SetField(TiffTag.SAMPLESPERPIXEL, 3);
				tiff.SetField(TiffTag.SAMPLEFORMAT, SampleFormat.IEEEFP);
				tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
				tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
				tiff.SetField(TiffTag.ROWSPERSTRIP, tiff.DefaultStripSize(0));
				byte[] line = new byte[w * 12];
				fixed (byte* linePtr = line)
				{
					float* values = (float*)linePtr;
					for (int y = 0; y < h; y++)
					{
						for (int x = 0; x < w; x++)
							RgbeToFloat(imageBuffer + ((long)y * w + x) * 4, out values[3 * x], out values[3 * x + 1], out values[3 * x + 2]);
						if (!tiff.WriteScanline(line, y))
							return -1;
					}
				}
			}
			return 1;
		}
		#endregion

		#region Metadata helpers
		/// <summary>
		/// Copies an IPTC IIM buffer and adds a keyword record (2:25) to it; an empty buffer first
		/// gets the record version (2:00). The keyword is written one byte a character. Returns
		/// the length of the new buffer.
		/// </summary>
		public static int AddIptcKeyword(int bufLenIn, byte* iptcBufIn, int keywordLen, string keyword, byte* iptcBufOut)
		{
			int at = bufLenIn;
			for (int i = 0; i < bufLenIn; i++)
				iptcBufOut[i] = iptcBufIn[i];
			if (bufLenIn == 0)
			{
				byte[] version = { 0x1C, 2, 0, 0, 2, 0, 4 };
				Marshal.Copy(version, 0, (IntPtr)iptcBufOut, 7);
				at = 7;
			}
			iptcBufOut[at] = 0x1C;
			iptcBufOut[at + 1] = 2;
			iptcBufOut[at + 2] = 25;
			iptcBufOut[at + 3] = (byte)(keywordLen >> 8);
			iptcBufOut[at + 4] = (byte)keywordLen;
			for (int i = 0; i < keywordLen; i++)
				iptcBufOut[at + 5 + i] = (byte)keyword[i];
			return at + 5 + keywordLen;
		}

		/// <summary>
		/// Puts the description of an ICC profile ('desc' tag, text or multi-localized) into a
		/// 32-byte zero-ended buffer. Returns the name length, 0 when the profile has none.
		/// </summary>
		public static int GetProfileName(int profileLen, byte* profileBuf, byte* profileName32)
		{
			int count = profileLen >= 132 ? IccInt(profileBuf + 128) : 0;
			for (int i = 0; i < count && 144 + 12 * i <= profileLen; i++)
			{
				byte* entry = profileBuf + 132 + 12 * i;
				int offset = IccInt(entry + 4), size = IccInt(entry + 8);
				if (IccInt(entry) != 0x64657363 || size < 16 || offset + size > profileLen)
					continue;
				byte* tag = profileBuf + offset;
				string name;
				if (IccInt(tag) == 0x6D6C7563)
				{
					// 'mluc': the first record's UTF-16BE text.
					int length = IccInt(tag + 20), at = IccInt(tag + 24);
					name = Encoding.BigEndianUnicode.GetString(NativeToArray(tag + at, Math.Min(length, size - at)));
				}
				else
					name = Encoding.ASCII.GetString(NativeToArray(tag + 12, Math.Min(IccInt(tag + 8), size - 12)));
				name = name.TrimEnd('\0');
				int n = Math.Min(31, name.Length);
				for (int k = 0; k < 32; k++)
					profileName32[k] = k < n ? (byte)name[k] : (byte)0;
				return n;
			}
			return 0;
		}

		/// <summary>
		/// Copies native bytes into a new array.
		/// </summary>
		private static byte[] NativeToArray(byte* source, int length)
		{
			byte[] bytes = new byte[Math.Max(0, length)];
			if (length > 0)
				Marshal.Copy((IntPtr)source, bytes, 0, length);
			return bytes;
		}

		private static int IccInt(byte* p)
		{
			return (p[0] << 24) | (p[1] << 16) | (p[2] << 8) | p[3];
		}

		private static byte[] BigEndianBytes(int value)
		{
			return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
		}

		/// <summary>
		/// Reads the zero-ended ASCII text held in the bytes of the ints from index on.
		/// </summary>
		private static string ExifText(int* exif, int index, int maxLength)
		{
			byte* text = (byte*)(exif + index);
			int n = 0;
			while (n < maxLength && text[n] != 0)
				n++;
			return Encoding.ASCII.GetString(NativeToArray(text, n)).Trim();
		}

		/// <summary>
		/// Writes one JPEG marker segment: marker, length, header bytes and data.
		/// </summary>
		private static void WriteJpegSegment(Stream file, int marker, byte[] header, byte[] data)
		{
			int length = 2 + header.Length + data.Length;
			file.Write(new byte[] { 0xFF, (byte)marker, (byte)(length >> 8), (byte)length }, 0, 4);
			file.Write(header, 0, header.Length);
			file.Write(data, 0, data.Length);
		}

		/// <summary>
		/// Builds the EXIF sub-directory entries (exposure time, f-number, ISO, date taken, focal
		/// length) from the int EXIF layout read by ExifInfo; each value is type, count and data.
		/// </summary>
		private static SortedList<int, byte[]> ExifEntries(int* exif)
		{
			SortedList<int, byte[]> entries = new SortedList<int, byte[]>();
			int[] rationals = { 0x829A, 0, 0x829D, 2, 0x920A, 10 };
			for (int i = 0; i < rationals.Length; i += 2)
			{
				int at = rationals[i + 1];
				if (exif[at] > 0 && exif[at + 1] > 0)
					entries.Add(rationals[i], IfdValue(5, 1, BitConverter.GetBytes((long)(uint)exif[at] | ((long)exif[at + 1] << 32))));
			}
			if (exif[5] > 0)
				entries.Add(0x8827, IfdValue(3, 1, BitConverter.GetBytes((ushort)exif[5])));
			string date = ExifText(exif, 37, 19);
			if (date.Length > 0)
				entries.Add(0x9003, IfdAscii(date));
			return entries;
		}

		/// <summary>
		/// The TIFF structure of a JPEG EXIF segment: IFD0 with orientation, model, date and the
		/// pointer to the EXIF sub-directory that follows it.
		/// </summary>
		private static byte[] ExifTiff(int* exif, int orientation)
		{
			SortedList<int, byte[]> main = new SortedList<int, byte[]>();
			if (orientation >= 1 && orientation <= 8)
				main.Add(0x0112, IfdValue(3, 1, BitConverter.GetBytes((ushort)orientation)));
			string model = ExifText(exif, 21, 64), date = ExifText(exif, 37, 19);
			if (model.Length > 0)
				main.Add(0x0110, IfdAscii(model));
			if (date.Length > 0)
				main.Add(0x0132, IfdAscii(date));
			main.Add(0x8769, IfdValue(4, 1, BitConverter.GetBytes(0)));
			int exifOffset = 8 + BuildIfd(main, 8).Length;
			main[0x8769] = IfdValue(4, 1, BitConverter.GetBytes(exifOffset));

			MemoryStream tiff = new MemoryStream();
			tiff.Write(new byte[] { (byte)'I', (byte)'I', 42, 0, 8, 0, 0, 0 }, 0, 8);
			byte[] ifd0 = BuildIfd(main, 8), exifIfd = BuildIfd(ExifEntries(exif), exifOffset);
			tiff.Write(ifd0, 0, ifd0.Length);
			tiff.Write(exifIfd, 0, exifIfd.Length);
			return tiff.ToArray();
		}

		private static byte[] IfdValue(int type, int count, byte[] data)
		{
			byte[] value = new byte[6 + data.Length];
			BitConverter.GetBytes((ushort)type).CopyTo(value, 0);
			BitConverter.GetBytes(count).CopyTo(value, 2);
			data.CopyTo(value, 6);
			return value;
		}

		private static byte[] IfdAscii(string text)
		{
			return IfdValue(2, text.Length + 1, Encoding.ASCII.GetBytes(text + "\0"));
		}

		/// <summary>
		/// Builds a little-endian TIFF directory placed at baseOffset in its file, its values of
		/// more than 4 bytes following it.
		/// </summary>
		private static byte[] BuildIfd(SortedList<int, byte[]> entries, int baseOffset)
		{
			int size = 2 + 12 * entries.Count + 4;
			MemoryStream directory = new MemoryStream(), values = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(directory);
			writer.Write((ushort)entries.Count);
			foreach (KeyValuePair<int, byte[]> entry in entries)
			{
				int length = entry.Value.Length - 6;
				writer.Write((ushort)entry.Key);
				writer.Write(entry.Value, 0, 6);
				if (length <= 4)
				{
					writer.Write(entry.Value, 6, length);
					writer.Write(new byte[4 - length]);
					continue;
				}
				writer.Write(baseOffset + size + (int)values.Length);
				values.Write(entry.Value, 6, length);
				if ((length & 1) != 0)
					values.WriteByte(0);
			}
			writer.Write(0);
			writer.Write(values.ToArray());
			return directory.ToArray();
		}

		/// <summary>
		/// Appends the EXIF sub-directory to a little-endian TIFF file written by LibTiff and points
		/// the ExifIFD tag of its first directory at it.
		/// </summary>
		private static void AppendExifIfd(string fileName, SortedList<int, byte[]> exif)
		{
			using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite))
			{
				BinaryReader reader = new BinaryReader(file);
				BinaryWriter writer = new BinaryWriter(file);
				file.Position = 4;
				file.Position = reader.ReadUInt32();
				int count = reader.ReadUInt16();
				for (int i = 0; i < count; i++)
				{
					long entry = file.Position;
					if (reader.ReadUInt16() == 0x8769)
					{
						long end = (file.Length + 1) & ~1L;
						file.Position = entry + 8;
						writer.Write((uint)end);
						file.Position = end;
						writer.Write(BuildIfd(exif, (int)end));
						break;
					}
					file.Position = entry + 12;
				}
				writer.Flush();
			}
		}
		#endregion

		#region Pixel helpers
		/// <summary>
		/// Copies RGB (or grey) rows of 8 or 16-bit samples, rowStride samples apart, into a 24-bit
		/// (or 8-bit grey palette) bitmap.
		/// </summary>
		private static Bitmap RowsToBitmap(int w, int h, int rowStride, int spp, bool from16, byte* image)
		{
			Bitmap bitmap = new Bitmap(w, h, spp == 1 ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb);
			if (spp == 1)
			{
				ColorPalette palette = bitmap.Palette;
				for (int i = 0; i < 256; i++)
					palette.Entries[i] = Color.FromArgb(i, i, i);
				bitmap.Palette = palette;
			}
			BitmapData data = bitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, bitmap.PixelFormat);
			for (int y = 0; y < h; y++)
			{
				byte* row = (byte*)data.Scan0 + (long)y * data.Stride;
				for (int x = 0; x < w; x++)
					for (int c = 0; c < spp; c++)
					{
						long index = (long)y * rowStride + x * spp + c;
						row[x * spp + spp - 1 - c] = from16 ? (byte)(((ushort*)image)[index] >> 8) : image[index];
					}
			}
			bitmap.UnlockBits(data);
			return bitmap;
		}

		/// <summary>
		/// Writes one component of a Radiance scanline: runs of 4 to 127 equal bytes as 128+count
		/// and the byte, other bytes as count (up to 128) and the bytes.
		/// </summary>
		private static void WriteRleComponent(Stream file, byte[] values)
		{
			int i = 0;
			while (i < values.Length)
			{
				int run = 1;
				while (i + run < values.Length && run < 127 && values[i + run] == values[i])
					run++;
				if (run >= 4)
				{
					file.WriteByte((byte)(128 + run));
					file.WriteByte(values[i]);
					i += run;
					continue;
				}
				int end = i;
				while (end < values.Length && end - i < 128)
				{
					int same = 1;
					while (end + same < values.Length && same < 4 && values[end + same] == values[end])
						same++;
					if (same >= 4)
						break;
					end++;
				}
				file.WriteByte((byte)(end - i));
				file.Write(values, i, end - i);
				i = end;
			}
		}
		#endregion
	}
}
