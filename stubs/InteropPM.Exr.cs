// Stand-in for the OpenEXR codec of InteropPM, the native imaging core of the program: the header
// information, a reader of single-part RGB scanline files (uncompressed, ZIPS, ZIP and PIZ; HALF,
// FLOAT or UINT channels) into RGBE, and a writer of half-float RGB scanline files from RGBE with
// the compression asked for (OpenEXR numbering: 0 none, 2 ZIPS, 3 ZIP, 4 PIZ).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace AldeFen
{
	public static unsafe partial class InteropPM
	{
		#region OpenEXR files
		/// <summary>
		/// Header of a scanline OpenEXR file: data window, compression, channels in file order with
		/// their pixel types (0 UINT, 1 HALF, 2 FLOAT) and where the line offset table starts.
		/// </summary>
		private sealed class ExrHeader
		{
			public int MinX, MinY, Width, Height, Compression, TableStart;
			public List<string> Names = new List<string>();
			public List<int> Types = new List<int>();
		}

		/// <summary>
		/// Fills the info layout of ImageInfo (width, height, 3 samples, 32 bits) from the header of
		/// an EXR file. Returns 32, or -1 when the file is not a scanline EXR file this codec reads.
		/// </summary>
		public static int GetExrInfo(string fileName, int* info)
		{
			try
			{
				using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read))
				{
					ExrHeader header = ReadExrHeader(new BinaryReader(file));
					if (header == null || ExrBlockLines(header.Compression) == 0 || !header.Names.Contains("R")
						|| !header.Names.Contains("G") || !header.Names.Contains("B"))
						return -1;
					info[0] = header.Width;
					info[1] = header.Height;
					info[2] = 3;
					info[3] = 32;
					return 32;
				}
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				return -1;
			}
		}

		/// <summary>
		/// Reads the R, G and B channels of an EXR file into an RGBE buffer of the size GetExrInfo
		/// gives, and fills pixDim (minimum, maximum, average) as GetHdrMinMax does.
		/// Returns 1, or a negative code when the file cannot be read.
		/// </summary>
		public static int ReadExrFile(string fileName, float* pixDim, byte* image)
		{
			try
			{
				byte[] file = File.ReadAllBytes(fileName);
				ExrHeader header = ReadExrHeader(new BinaryReader(new MemoryStream(file)));
				int lines = header == null ? 0 : ExrBlockLines(header.Compression);
				if (lines == 0)
					return -1;
				int w = header.Width, h = header.Height, lineBytes = 0;
				int[] rgb = { header.Names.IndexOf("R"), header.Names.IndexOf("G"), header.Names.IndexOf("B") };
				int[] sizes = new int[header.Types.Count], offsets = new int[header.Types.Count];
				for (int c = 0; c < sizes.Length; c++)
				{
					sizes[c] = header.Types[c] == 1 ? 1 : 2;
					offsets[c] = lineBytes;
					lineBytes += w * 2 * sizes[c];
				}
				if (rgb[0] < 0 || rgb[1] < 0 || rgb[2] < 0)
					return -1;

				float[] value = new float[3];
				for (int block = 0; block < (h + lines - 1) / lines; block++)
				{
					int at = (int)BitConverter.ToInt64(file, header.TableStart + 8 * block);
					int y = BitConverter.ToInt32(file, at) - header.MinY, size = BitConverter.ToInt32(file, at + 4);
					int n = Math.Min(lines, h - y);
					if (y < 0 || y >= h)
						return -2;
					byte[] raw = ExrDecompress(header.Compression, file, at + 8, size, n * lineBytes, sizes, w, n);
					if (raw == null)
						return -2;
					for (int l = 0; l < n; l++)
						for (int x = 0; x < w; x++)
						{
							for (int c = 0; c < 3; c++)
							{
								int channel = rgb[c], type = header.Types[channel];
								int sample = l * lineBytes + offsets[channel] + x * 2 * sizes[channel];
								float v = type == 1 ? ExrHalfToFloat(BitConverter.ToUInt16(raw, sample))
									: type == 2 ? BitConverter.ToSingle(raw, sample) : BitConverter.ToUInt32(raw, sample);
								value[c] = v > 0 ? Math.Min(v, 1e30f) : 0f;
							}
							FloatToRgbe(value[0], value[1], value[2], image + ((long)(y + l) * w + x) * 4);
						}
				}
				int result = GetHdrMinMax(w, h, image, pixDim);
				return result < 0 ? result : 1;
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is InvalidDataException
				|| e is ArgumentException || e is IndexOutOfRangeException || e is OverflowException)
			{
				return -2;
			}
		}

		/// <summary>
		/// Writes an RGBE buffer as an OpenEXR scanline file of half-float B, G and R channels with
		/// the given compression (0 none, 2 ZIPS, 3 ZIP, 4 PIZ). A block that does not shrink is
		/// stored uncompressed, as the format asks. Returns 1, or -1 when it cannot be written.
		/// </summary>
		public static int WriteExr(string fileName, int w, int h, int compressionType, byte* image)
		{
			int lines = ExrBlockLines(compressionType), lineBytes = w * 6;
			if (lines == 0)
				return -1;
			int blocks = (h + lines - 1) / lines;
			int[] sizes = { 1, 1, 1 };
			MemoryStream channels = new MemoryStream();
			foreach (char name in "BGR")
				channels.Write(new byte[] { (byte)name, 0, 1, 0, 0, 0, 0, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0 }, 0, 18);
			channels.WriteByte(0);
			try
			{
				using (FileStream file = new FileStream(fileName, FileMode.Create))
				{
					BinaryWriter writer = new BinaryWriter(file);
					writer.Write(20000630);
					writer.Write(2);
					WriteExrAttribute(writer, "channels", "chlist", channels.ToArray());
					WriteExrAttribute(writer, "compression", "compression", new byte[] { (byte)compressionType });
					WriteExrAttribute(writer, "dataWindow", "box2i", ExrInts(0, 0, w - 1, h - 1));
					WriteExrAttribute(writer, "displayWindow", "box2i", ExrInts(0, 0, w - 1, h - 1));
					WriteExrAttribute(writer, "lineOrder", "lineOrder", new byte[1]);
					WriteExrAttribute(writer, "pixelAspectRatio", "float", BitConverter.GetBytes(1f));
					WriteExrAttribute(writer, "screenWindowCenter", "v2f", ExrInts(0, 0));
					WriteExrAttribute(writer, "screenWindowWidth", "float", BitConverter.GetBytes(1f));
					writer.Write((byte)0);

					long tableStart = file.Position;
					long[] offsets = new long[blocks];
					writer.Write(new byte[8 * blocks]);
					for (int block = 0; block < blocks; block++)
					{
						int y = block * lines, n = Math.Min(lines, h - y);
						byte[] raw = new byte[n * lineBytes];
						for (int l = 0; l < n; l++)
							for (int x = 0; x < w; x++)
							{
								float r, g, b;
								RgbeToFloat(image + ((long)(y + l) * w + x) * 4, out r, out g, out b);
								int at = l * lineBytes + 2 * x;
								ExrPutHalf(raw, at, b);
								ExrPutHalf(raw, at + 2 * w, g);
								ExrPutHalf(raw, at + 4 * w, r);
							}
						byte[] packed = compressionType == 0 ? raw : compressionType == 4 ? PizCompress(raw, sizes, w, n) : ExrZipCompress(raw);
						if (packed.Length >= raw.Length)
							packed = raw;
						offsets[block] = file.Position;
						writer.Write(y);
						writer.Write(packed.Length);
						writer.Write(packed);
					}
					file.Position = tableStart;
					foreach (long offset in offsets)
						writer.Write(offset);
					writer.Flush();
				}
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				return -1;
			}
			return 1;
		}

		/// <summary>
		/// Reads the header attributes that the codec uses; null when the file is not a
		/// single-part scanline EXR file or has subsampled channels.
		/// </summary>
		private static ExrHeader ReadExrHeader(BinaryReader reader)
		{
			// Version flags: tiled (0x200), deep data (0x800) and multi-part (0x1000) are not read.
			if (reader.ReadInt32() != 20000630 || (reader.ReadInt32() & 0x1A00) != 0)
				return null;
			ExrHeader header = new ExrHeader();
			for (string name = ReadExrString(reader); name.Length > 0; name = ReadExrString(reader))
			{
				ReadExrString(reader);
				int size = reader.ReadInt32();
				long next = reader.BaseStream.Position + size;
				if (name == "channels")
					for (string channel = ReadExrString(reader); channel.Length > 0; channel = ReadExrString(reader))
					{
						header.Names.Add(channel);
						header.Types.Add(reader.ReadInt32());
						reader.ReadInt32();
						if (reader.ReadInt32() != 1 || reader.ReadInt32() != 1)
							return null;
					}
				else if (name == "compression")
					header.Compression = reader.ReadByte();
				else if (name == "dataWindow")
				{
					header.MinX = reader.ReadInt32();
					header.MinY = reader.ReadInt32();
					header.Width = reader.ReadInt32() - header.MinX + 1;
					header.Height = reader.ReadInt32() - header.MinY + 1;
				}
				reader.BaseStream.Position = next;
			}
			header.TableStart = (int)reader.BaseStream.Position;
			return header;
		}

		private static string ReadExrString(BinaryReader reader)
		{
			List<byte> text = new List<byte>();
			for (byte c = reader.ReadByte(); c != 0; c = reader.ReadByte())
				text.Add(c);
			return System.Text.Encoding.ASCII.GetString(text.ToArray());
		}

		private static void WriteExrAttribute(BinaryWriter writer, string name, string type, byte[] value)
		{
			writer.Write(System.Text.Encoding.ASCII.GetBytes(name + "\0" + type + "\0"));
			writer.Write(value.Length);
			writer.Write(value);
		}

		private static byte[] ExrInts(params int[] values)
		{
			byte[] bytes = new byte[values.Length * 4];
			Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
			return bytes;
		}

		/// <summary>
		/// Scanlines in a block for a compression the codec handles, 0 for the others.
		/// </summary>
		private static int ExrBlockLines(int compression)
		{
			switch (compression)
			{
				case 0:
				case 2:
					return 1;
				case 3:
					return 16;
				case 4:
					return 32;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Gives the uncompressed bytes of one block (n lines of width w; channel sizes in 16-bit
		/// units), or null when they cannot be decoded.
		/// </summary>
		private static byte[] ExrDecompress(int compression, byte[] file, int at, int size, int rawSize, int[] sizes, int w, int n)
		{
			byte[] raw = new byte[rawSize];
			if (size == rawSize)
			{
				Array.Copy(file, at, raw, 0, size);
				return raw;
			}
			if (compression == 4)
				return PizUncompress(file, at, sizes, w, n, rawSize);
			if (compression == 0)
				return null;

			// ZIP and ZIPS: a zlib stream of the predicted, interleaved bytes.
			byte[] packed = new byte[rawSize];
			using (DeflateStream inflate = new DeflateStream(new MemoryStream(file, at + 2, size - 2), CompressionMode.Decompress))
			{
				int got = 0, read;
				while (got < rawSize && (read = inflate.Read(packed, got, rawSize - got)) > 0)
					got += read;
				if (got < rawSize)
					return null;
			}
			for (int i = 1; i < rawSize; i++)
				packed[i] = (byte)(packed[i - 1] + packed[i] - 128);
			int half = (rawSize + 1) / 2;
			for (int i = 0; i < rawSize; i++)
				raw[i] = packed[(i & 1) == 0 ? i / 2 : half + i / 2];
			return raw;
		}

		/// <summary>
		/// ZIP compression of a block: even bytes then odd bytes, each byte stored as its
		/// difference to the previous one plus 128, in a zlib stream.
		/// </summary>
		private static byte[] ExrZipCompress(byte[] raw)
		{
			int half = (raw.Length + 1) / 2;
			byte[] packed = new byte[raw.Length];
			for (int i = 0; i < raw.Length; i++)
				packed[(i & 1) == 0 ? i / 2 : half + i / 2] = raw[i];
			for (int i = raw.Length - 1; i > 0; i--)
				packed[i] = (byte)(packed[i] - packed[i - 1] + 128);

			MemoryStream zlib = new MemoryStream();
			zlib.WriteByte(0x78);
			zlib.WriteByte(0x9C);
			using (DeflateStream deflate = new DeflateStream(zlib, CompressionMode.Compress, true))
				deflate.Write(packed, 0, packed.Length);
			uint a = 1, b = 0;
			foreach (byte v in packed)
			{
				a = (a + v) % 65521;
				b = (b + a) % 65521;
			}
			zlib.Write(BigEndianBytes((int)(b << 16 | a)), 0, 4);
			return zlib.ToArray();
		}
		#endregion

		#region PIZ compression
		/// <summary>
		/// PIZ compression of a block: the 16-bit values of each channel gathered, mapped through
		/// the table of the values used (a bitmap of them is stored), wavelet transformed and
		/// Huffman coded.
		/// </summary>
		private static byte[] PizCompress(byte[] raw, int[] sizes, int w, int n)
		{
			ushort[] values = new ushort[raw.Length / 2];
			PizArrange(raw, values, sizes, w, n, false);
			byte[] bitmap = new byte[8192];
			foreach (ushort v in values)
				bitmap[v >> 3] |= (byte)(1 << (v & 7));
			bitmap[0] &= 0xFE;
			int min = 8191, max = 0;
			for (int i = 0; i < 8192; i++)
				if (bitmap[i] != 0)
				{
					min = Math.Min(min, i);
					max = i;
				}
			ushort[] table = new ushort[65536];
			int count = 0;
			for (int i = 0; i < 65536; i++)
				if (i == 0 || (bitmap[i >> 3] & (1 << (i & 7))) != 0)
					table[i] = (ushort)count++;
			for (int i = 0; i < values.Length; i++)
				values[i] = table[values[i]];
			PizWavelets(values, sizes, w, n, count - 1, false);

			MemoryStream output = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(output);
			writer.Write((ushort)min);
			writer.Write((ushort)max);
			if (min <= max)
				writer.Write(bitmap, min, max - min + 1);
			byte[] coded = PizHuffmanCompress(values);
			writer.Write(coded.Length);
			writer.Write(coded);
			return output.ToArray();
		}

		private static byte[] PizUncompress(byte[] file, int at, int[] sizes, int w, int n, int rawSize)
		{
			int min = BitConverter.ToUInt16(file, at), max = BitConverter.ToUInt16(file, at + 2);
			byte[] bitmap = new byte[8192];
			at += 4;
			if (max >= 8192)
				return null;
			if (min <= max)
			{
				Array.Copy(file, at, bitmap, min, max - min + 1);
				at += max - min + 1;
			}
			ushort[] table = new ushort[65536];
			int count = 0;
			for (int i = 0; i < 65536; i++)
				if (i == 0 || (bitmap[i >> 3] & (1 << (i & 7))) != 0)
					table[count++] = (ushort)i;
			ushort[] values = new ushort[rawSize / 2];
			if (!PizHuffmanUncompress(file, at + 4, BitConverter.ToInt32(file, at), values))
				return null;
			PizWavelets(values, sizes, w, n, count - 1, true);
			for (int i = 0; i < values.Length; i++)
				values[i] = table[values[i]];
			byte[] raw = new byte[rawSize];
			PizArrange(raw, values, sizes, w, n, true);
			return raw;
		}

		/// <summary>
		/// Moves the little-endian 16-bit values of a block between line order (raw: each line
		/// holds each channel's samples in turn) and channel order (values: all lines of a channel).
		/// </summary>
		private static void PizArrange(byte[] raw, ushort[] values, int[] sizes, int w, int n, bool toRaw)
		{
			int[] starts = new int[sizes.Length];
			for (int c = 1; c < sizes.Length; c++)
				starts[c] = starts[c - 1] + w * n * sizes[c - 1];
			int position = 0;
			for (int l = 0; l < n; l++)
				for (int c = 0; c < sizes.Length; c++)
					for (int k = 0; k < w * sizes[c]; k++, position += 2)
					{
						int at = starts[c] + l * w * sizes[c] + k;
						if (toRaw)
						{
							raw[position] = (byte)values[at];
							raw[position + 1] = (byte)(values[at] >> 8);
						}
						else
							values[at] = (ushort)(raw[position] | raw[position + 1] << 8);
					}
		}

		private static void PizWavelets(ushort[] values, int[] sizes, int w, int n, int maxValue, bool decode)
		{
			fixed (ushort* start = values)
			{
				ushort* channel = start;
				foreach (int size in sizes)
				{
					for (int j = 0; j < size; j++)
						PizWavelet(channel + j, w, size, n, w * size, maxValue < (1 << 14), decode);
					channel += w * n * size;
				}
			}
		}

		/// <summary>
		/// The 2D Haar wavelet of PIZ over nx by ny values ox and oy apart, level by level on the
		/// smaller side (decoding from the top level down); 14-bit arithmetic when all values are
		/// below 2^14, modulo 2^16 otherwise.
		/// </summary>
		private static void PizWavelet(ushort* data, int nx, int ox, int ny, int oy, bool w14, bool decode)
		{
			int levels = 0;
			while ((2 << levels) <= Math.Min(nx, ny))
				levels++;
			for (int k = 0; k < levels; k++)
			{
				int p = 1 << (decode ? levels - 1 - k : k), p2 = p << 1;
				ushort* py = data, ey = data + oy * (ny - p2);
				for (; py <= ey; py += oy * p2)
				{
					ushort* px = py, ex = py + ox * (nx - p2);
					for (; px <= ex; px += ox * p2)
					{
						ushort* p01 = px + ox * p, p10 = px + oy * p, p11 = p10 + ox * p;
						if (decode)
							PizWaveletQuad(px, p10, p01, p11, w14, true);
						else
							PizWaveletQuad(px, p01, p10, p11, w14, false);
					}
					if ((nx & p) != 0)
						PizWaveletPair(ref *px, ref *(px + oy * p), w14, decode);
				}
				if ((ny & p) != 0)
					for (ushort* px = py, ex = py + ox * (nx - p2); px <= ex; px += ox * p2)
						PizWaveletPair(ref *px, ref *(px + ox * p), w14, decode);
			}
		}

		/// <summary>
		/// Transforms a 2 by 2 group: the pairs (a, b) and (c, d), then the pairs of their results.
		/// </summary>
		private static void PizWaveletQuad(ushort* a, ushort* b, ushort* c, ushort* d, bool w14, bool decode)
		{
			PizWaveletPair(ref *a, ref *b, w14, decode);
			PizWaveletPair(ref *c, ref *d, w14, decode);
			PizWaveletPair(ref *a, ref *c, w14, decode);
			PizWaveletPair(ref *b, ref *d, w14, decode);
		}

		/// <summary>
		/// One Haar step: (a, b) to (mean, difference), or back.
		/// </summary>
		private static void PizWaveletPair(ref ushort a, ref ushort b, bool w14, bool decode)
		{
			if (w14 && !decode)
			{
				short x = (short)a, y = (short)b;
				a = (ushort)((x + y) >> 1);
				b = (ushort)(x - y);
			}
			else if (w14)
			{
				short l = (short)a, h = (short)b;
				int x = l + (h & 1) + (h >> 1);
				a = (ushort)x;
				b = (ushort)(x - h);
			}
			else if (!decode)
			{
				int x = (a + 32768) & 65535, m = (x + b) >> 1, d = x - b;
				if (d < 0)
					m = (m + 32768) & 65535;
				a = (ushort)m;
				b = (ushort)(d & 65535);
			}
			else
			{
				int m = a, d = b, y = (m - (d >> 1)) & 65535;
				a = (ushort)((d + y - 32768) & 65535);
				b = (ushort)y;
			}
		}
		#endregion

		#region Huffman coding of PIZ
		/// <summary>
		/// Bits written or read most significant first.
		/// </summary>
		private sealed class ExrBits
		{
			public MemoryStream Output = new MemoryStream();
			public long Count;
			private ulong buffer;
			private int pending, position, end;
			private byte[] input;

			public ExrBits()
			{
			}

			public ExrBits(byte[] input, int position, int end)
			{
				this.input = input;
				this.position = position;
				this.end = end;
			}

			public void Put(int n, long bits)
			{
				buffer = (buffer << n) | (ulong)bits;
				pending += n;
				Count += n;
				while (pending >= 8)
					Output.WriteByte((byte)(buffer >> (pending -= 8)));
			}

			public byte[] ToArray()
			{
				if (pending > 0)
					Output.WriteByte((byte)(buffer << (8 - pending)));
				pending = 0;
				return Output.ToArray();
			}

			public long Peek(int n)
			{
				for (; pending < n; pending += 8)
					buffer = (buffer << 8) | (position < end ? input[position++] : 0u);
				return (long)(buffer >> (pending - n)) & ((1L << n) - 1);
			}

			public long Get(int n)
			{
				long bits = Peek(n);
				pending -= n;
				return bits;
			}
		}

		/// <summary>
		/// Huffman codes of the values (and one run symbol after the largest), stored as: smallest
		/// and run symbol, table length, bit count, 0, the code lengths (6 bits, runs of zero
		/// lengths shortened) and the codes; runs of more than 32 equal values are sent as value,
		/// run symbol and 8-bit count.
		/// </summary>
		private static byte[] PizHuffmanCompress(ushort[] values)
		{
			long[] frequencies = new long[65537];
			foreach (ushort v in values)
				frequencies[v]++;
			int smallest = 0, runSymbol = 65535;
			while (frequencies[smallest] == 0)
				smallest++;
			while (frequencies[runSymbol] == 0)
				runSymbol--;
			frequencies[++runSymbol] = 1;
			int[] lengths = PizHuffmanLengths(frequencies, smallest, runSymbol);
			long[] codes = PizHuffmanCodes(lengths);

			ExrBits table = new ExrBits();
			for (int i = smallest; i <= runSymbol; i++)
			{
				int zeros = 0;
				while (i + zeros <= runSymbol && zeros < 261 && lengths[i + zeros] == 0)
					zeros++;
				if (zeros >= 6)
				{
					table.Put(6, 63);
					table.Put(8, zeros - 6);
				}
				else if (zeros >= 2)
					table.Put(6, 57 + zeros);
				else
					table.Put(6, lengths[i]);
				i += Math.Max(zeros, 1) - 1;
			}
			byte[] tableBytes = table.ToArray();

			ExrBits data = new ExrBits();
			int run = 0;
			for (int i = 1; i <= values.Length; i++)
			{
				int v = values[i - 1];
				if (i < values.Length && values[i] == v && run < 255)
				{
					run++;
					continue;
				}
				if (run > 32)
				{
					data.Put(lengths[v], codes[v]);
					data.Put(lengths[runSymbol], codes[runSymbol]);
					data.Put(8, run);
				}
				else
					for (int r = 0; r <= run; r++)
						data.Put(lengths[v], codes[v]);
				run = 0;
			}
			long bitCount = data.Count;
			byte[] dataBytes = data.ToArray();

			MemoryStream output = new MemoryStream();
			output.Write(ExrInts(smallest, runSymbol, tableBytes.Length, (int)bitCount, 0), 0, 20);
			output.Write(tableBytes, 0, tableBytes.Length);
			output.Write(dataBytes, 0, dataBytes.Length);
			return output.ToArray();
		}

		private static bool PizHuffmanUncompress(byte[] source, int at, int length, ushort[] output)
		{
			int smallest = BitConverter.ToInt32(source, at), runSymbol = BitConverter.ToInt32(source, at + 4);
			int tableLength = BitConverter.ToInt32(source, at + 8);
			long bitsLeft = BitConverter.ToUInt32(source, at + 12);
			if (smallest < 0 || runSymbol >= 65537 || smallest > runSymbol || bitsLeft > 8L * (length - 20 - tableLength))
				return false;
			ExrBits table = new ExrBits(source, at + 20, at + 20 + tableLength);
			int[] lengths = new int[65537];
			for (int i = smallest; i <= runSymbol; i++)
			{
				int l = (int)table.Get(6);
				if (l < 59)
					lengths[i] = l;
				else
					i += (l == 63 ? (int)table.Get(8) + 6 : l - 57) - 1;
			}
			long[] codes = PizHuffmanCodes(lengths);

			// Codes of up to 14 bits are found in one table look-up; longer ones from the lists
			// of codes under their first 14 bits.
			byte[] shortLength = new byte[16384];
			int[] shortSymbol = new int[16384];
			List<int>[] longSymbols = new List<int>[16384];
			for (int s = smallest; s <= runSymbol; s++)
			{
				int l = lengths[s];
				if (l > 14)
				{
					int prefix = (int)(codes[s] >> (l - 14));
					(longSymbols[prefix] = longSymbols[prefix] ?? new List<int>()).Add(s);
				}
				else if (l > 0)
					for (int e = (int)(codes[s] << (14 - l)), k = 0; k < 1 << (14 - l); k++)
					{
						shortLength[e + k] = (byte)l;
						shortSymbol[e + k] = s;
					}
			}

			ExrBits data = new ExrBits(source, at + 20 + tableLength, at + length);
			int count = 0;
			while (count < output.Length)
			{
				int peek = (int)Math.Min(14, bitsLeft), symbol = -1, l = 0;
				int index = (int)(data.Peek(peek) << (14 - peek));
				if (shortLength[index] > 0 && shortLength[index] <= bitsLeft)
				{
					symbol = shortSymbol[index];
					l = shortLength[index];
				}
				else if (longSymbols[index] != null)
					foreach (int s in longSymbols[index])
						if (lengths[s] <= bitsLeft && data.Peek(lengths[s]) == codes[s])
						{
							symbol = s;
							l = lengths[s];
							break;
						}
				if (symbol < 0)
					return false;
				data.Get(l);
				bitsLeft -= l;
				if (symbol != runSymbol)
				{
					output[count++] = (ushort)symbol;
					continue;
				}
				int repeat = bitsLeft >= 8 ? (int)data.Get(8) : -1;
				bitsLeft -= 8;
				if (count == 0 || repeat < 0 || count + repeat > output.Length)
					return false;
				for (; repeat > 0; repeat--, count++)
					output[count] = output[count - 1];
			}
			return true;
		}

		/// <summary>
		/// Code lengths of a Huffman tree over the symbols from first to last that occur, built
		/// with two queues over the symbols sorted by frequency.
		/// </summary>
		private static int[] PizHuffmanLengths(long[] frequencies, int first, int last)
		{
			List<int> used = new List<int>();
			for (int i = first; i <= last; i++)
				if (frequencies[i] > 0)
					used.Add(i);
			int n = used.Count, leaf = 0, node = n;
			int[] symbols = used.ToArray(), parent = new int[2 * n - 1], depth = new int[2 * n - 1];
			long[] weight = new long[2 * n - 1], keys = new long[n];
			for (int i = 0; i < n; i++)
				keys[i] = frequencies[symbols[i]];
			Array.Sort(keys, symbols);
			Array.Copy(keys, weight, n);
			for (int next = n; next < 2 * n - 1; next++)
				for (int pick = 0; pick < 2; pick++)
				{
					int child = leaf < n && (node >= next || weight[leaf] <= weight[node]) ? leaf++ : node++;
					parent[child] = next;
					weight[next] += weight[child];
				}
			int[] lengths = new int[65537];
			for (int i = 2 * n - 3; i >= 0; i--)
				depth[i] = depth[parent[i]] + 1;
			for (int i = 0; i < n; i++)
				lengths[symbols[i]] = depth[i];
			return lengths;
		}

		/// <summary>
		/// Canonical codes from code lengths: longer codes take the numerically lower values, and
		/// codes of one length increase with the symbol.
		/// </summary>
		private static long[] PizHuffmanCodes(int[] lengths)
		{
			long[] next = new long[59];
			foreach (int l in lengths)
				next[l]++;
			long code = 0;
			for (int l = 58; l > 0; l--)
			{
				long following = (code + next[l]) >> 1;
				next[l] = code;
				code = following;
			}
			long[] codes = new long[lengths.Length];
			for (int i = 0; i < lengths.Length; i++)
				if (lengths[i] > 0)
					codes[i] = next[lengths[i]]++;
			return codes;
		}
		#endregion

		#region Half floats
		/// <summary>
		/// Stores a non-negative float as a little-endian half float, rounded to nearest even and
		/// limited to the largest half value.
		/// </summary>
		private static void ExrPutHalf(byte[] buffer, int at, float value)
		{
			float f = Math.Min(value, 65504f);
			uint bits = *(uint*)&f, mantissa = bits & 0x7FFFFF, half, rest, halfway;
			int exponent = (int)(bits >> 23) - 112;
			if (exponent <= 0)
			{
				int shift = 14 - exponent;
				mantissa |= 0x800000;
				half = shift > 24 ? 0 : mantissa >> shift;
				rest = shift > 24 ? 0 : mantissa & ((1u << shift) - 1);
				halfway = shift > 24 ? 1 : 1u << (shift - 1);
			}
			else
			{
				half = (uint)exponent << 10 | mantissa >> 13;
				rest = mantissa & 0x1FFF;
				halfway = 0x1000;
			}
			if (rest > halfway || (rest == halfway && (half & 1) != 0))
				half++;
			buffer[at] = (byte)half;
			buffer[at + 1] = (byte)(half >> 8);
		}

		/// <summary>
		/// A half float as a float; negative values give 0 and infinities the largest exponent.
		/// </summary>
		private static float ExrHalfToFloat(ushort h)
		{
			int exponent = h >> 10, mantissa = h & 1023;
			if (exponent >= 32)
				return 0f;
			if (exponent == 0)
				return mantissa / 16777216f;
			uint bits = (uint)(Math.Min(exponent, 30) + 112) << 23 | (uint)mantissa << 13;
			return *(float*)&bits;
		}
		#endregion
	}
}
