/*
 * Reads and writes the .gar container: a 4-byte signature followed by records, each holding a
 * name, a 12-byte field block and a payload whose bytes are shifted by the output of a seeded
 * xorshift generator. Parsing runs ParseStream, then Unpack, which reverses the shift and inflates
 * each payload, then the base class's ParseDataFiles. Writing runs Write, then Sss.Generate for
 * the single .sss entry, then the AddImages overloads, which walk clients, sites, locations,
 * assets and tests to add JPEG entries, then Pack, which deflates, shifts and frames each entry.
 * Pack and Unpack must consume the generator in the same order for the bytes to round-trip.
 */
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using Newtonsoft.Json;
using NLog;
using ZenlaLix.Connect.Core.Extensions;
using ZenlaLix.Connect.Core.Formats.Seaward.Shared;
using ZenlaLix.Connect.Core.Helpers;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Connect.Core.Models.Seaward;
using ZenlaLix.Dal;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ZenlaLix.Connect.Core.Formats.Seaward
{
	/// <summary>
	/// A representation of a file in a .tar or .gar file.
	/// </summary>
	public struct DeviceDataFile
	{
		/// <summary>
		/// Entry path with '/' separators, e.g. "Site/Loc/A1/image.jpg"; ParseDataFiles splits on
		/// '/' to decide where an image belongs.
		/// </summary>
		public string Name;
		public byte[] Bytes;

		/// <summary>
		/// Shows the name and byte count, e.g. "Generated.sss [2048]"; this is the text the
		/// unhandled-file warning in ParseDataFiles prints.
		/// </summary>
		public override string ToString()
			=> $"{Name} [{Bytes.Length}]";
	}

	/// <summary>
	/// Adds the container layer over the shared parsing in SeawardGarTarFormatBase; _settings
	/// supplies the descriptor in Fingerprint and the comment mapping passed to Sss.Generate.
	/// </summary>
	public class SeawardGarFormat : SeawardGarTarFormatBase, IFileFormat, IWritableFormat
	{
		/// <summary>
		/// When set, this replaces DateTime.Now.Ticks as Pack's timestamp source, and because the
		/// timestamp seeds the generator, a fixed value makes Pack's output repeatable. It is
		/// static, so it affects every instance and subclass.
		/// </summary>
		public static Func<long>? GetTicksOverride;

		[Obsolete("Do not use the parameterless constructor - this is here for reflection only.")]
		public SeawardGarFormat()
		{
		}

		public SeawardGarFormat(SeawardBaseFormatSettings settings) : base(settings)
		{
		}

		/// <summary>
		/// Virtual so SeawardGarFormatNoExtension can return an empty extension; Write appends it
		/// after a dot.
		/// </summary>
		public virtual string FileExtension => "gar";
		/// <summary>
		/// This class and SeawardGarFormatNoExtension build the same prefix, so
		/// ConfigureFromFingerprint accepts either one's fingerprint.
		/// </summary>
		public string Fingerprint => "SeawardGarFormat:" + _settings.Descriptor;

		/// <summary>
		/// Write needs full tests with results and images, since it emits the .sss and every asset
		/// and test image; a new descriptor is built on each read.
		/// </summary>
		public PatDatasetCompletenessDescriptor DatasetCompletenessRequiredForWrite => new PatDatasetCompletenessDescriptor
		{
			IncludesTests = IncludesTestsEnum.Full,
			IncludesTestResults = true,
			IncludesImages = true,
		};

		/// <inheritdoc />
		public void ConfigureFromFingerprint(string fingerprint)
		{
			// The unanchored pattern takes everything after the first "SeawardGarFormat:" as the
			// descriptor, e.g. "SeawardGarFormat:abc" gives "abc"; text without the prefix throws.
			var match = Regex.Match(fingerprint, @"SeawardGarFormat:(?<Descriptor>.+)");
			if (!match.Success) throw new ArgumentOutOfRangeException(nameof(fingerprint));
			_settings.ConfigureFromDescriptor(match.Groups["Descriptor"].Value);

			// Settings are applied first and the fingerprint is rebuilt from them. A descriptor
			// the settings store differently, or text before the prefix, makes the two differ and
			// throws.
			if (fingerprint != Fingerprint)
				throw new Exception("Configured fingerprint differs from requested value. Requested:\"" + fingerprint + "\", actual: \"" + Fingerprint + "\"");
		}

		#region Implementation of IFileFormat

		/// <inheritdoc />
		public PatDataset ParseStream(Stream stream, EventHandler<StreamParseProgressEventArgs>? streamParseProgressEvent = null)
		{
			// Rejects a stream that IsGar does not recognise before any unpacking.
			if (!stream.IsGar())
				throw new ArgumentException("Stream must be in gar format.");

			var deviceDataFiles = Unpack(stream);

			return ParseDataFiles(deviceDataFiles);
		}

		/// <inheritdoc />
		public string Write(PatDataset dataSet, string directory, string fileNameBase)
		{
			// For fileNameBase "export" this gives "export.gar" inside directory.
			var filename = Path.Combine(directory, fileNameBase + "." + FileExtension);

			{
				// The generated clients data becomes the archive's one .sss entry, and
				// ParseDataFiles requires exactly one.
				var bytes = Sss.Generate(dataSet.Clients, _settings.CommentMappingSettings);

				var deviceFiles = new List<DeviceDataFile>
				{
					new DeviceDataFile {Bytes = bytes, Name="Generated.sss"},
				};

				// Images follow the .sss entry in archive order.
				AddImages(dataSet, deviceFiles);

				var memoryStream = Pack(deviceFiles);
				// WriteAllBytes overwrites any existing file of this name.
				System.IO.File.WriteAllBytes(filename, memoryStream.ToArray());
				return filename;
			}
		}

		/// <summary>
		/// Visits every site of every client; images that are null add nothing.
		/// </summary>
		private void AddImages(PatDataset dataSet, List<DeviceDataFile> deviceFiles)
		{
			foreach (var site in dataSet.Clients.SelectMany(c => c.Sites))
				AddImages(site, deviceFiles);
		}

		private void AddImages(Site site, List<DeviceDataFile> deviceFiles)
		{
			foreach (var location in site.Locations)
				AddImages(site.Name, location, deviceFiles);
		}

		/// <summary>
		/// Returns the input array itself when GDI+ identifies it as JPEG; otherwise it redraws the
		/// image at the same size and re-encodes it as JPEG. Bytes that are not an image make
		/// Image.FromStream throw, failing the caller.
		/// </summary>
		public static byte[] ConvertToJpegIfNeeded(byte[] bytes)
		{
			using var ms = new MemoryStream(bytes);
			using var image = Image.FromStream(ms);
			if (ImageFormat.Jpeg.Equals(image.RawFormat))
				return bytes;

			// Convert to jpeg
			var msConvert = new MemoryStream();
			try
			{
				// A fresh Bitmap of this size starts fully transparent; drawing the source over a
				// cleared background flattens any alpha before JPEG encoding.
				using (var bitmap = new Bitmap(image.Width, image.Height))
				using (var g = Graphics.FromImage(bitmap))
				{
					// Seaward software display transparent images as corrupted, avoid transparency
					g.Clear(Color.White);
					g.DrawImage(image, 0, 0, image.Width, image.Height);
					bitmap.Save(msConvert, ImageFormat.Jpeg);
				}

				// Copied out before the finally block disposes the stream.
				return msConvert.ToArray();
			}
			finally
			{
				msConvert?.Dispose();
			}
		}

		/// <summary>
		/// Builds the folder names ParseDataFiles expects: "site/location/asset" for asset images
		/// (4 path parts) and "site/location/asset/yyyy-MM-dd-HH-mm-ss" for test images (5 parts).
		/// </summary>
		private void AddImages(string siteName, Location location, List<DeviceDataFile> deviceFiles)
		{
			var pathName = siteName + "/" + location.Name;
			
			foreach(var asset in location.Assets)
			{
				var assetName = pathName + "/" + asset.AssetId;
				// The asset's own image is added before its files, so on reading back it comes
				// first in its folder and is again taken as asset.Image.
				AddImage(assetName + "/image.jpg", asset.Image, deviceFiles);
				AddImages(assetName, asset.Files, deviceFiles);

				foreach (var test in asset.Tests)
				{
					// Test dates use the same pattern that ParseDataFiles passes to ParseExact, so
					// a test image maps back to its test by date.
					var testName = string.Format("{0}/{1:yyyy-MM-dd-HH-mm-ss}", assetName, test.Date);
					AddImage(testName + "/image.jpg", test.Image, deviceFiles);
					AddImages(testName, test.Files, deviceFiles);
				}
			}
		}

		/// <summary>
		/// Each attached file keeps its own name inside the asset or test folder; AddImage then
		/// forces the extension to .jpg.
		/// </summary>
		private void AddImages(string assetName, ICollection<ZenlaLix.Dal.File> files, List<DeviceDataFile> deviceFiles)
		{
			foreach (var otherFile in files)
				AddImage(assetName + "/" + otherFile.Filename, otherFile.IncomingBytes, deviceFiles);
		}

		/// <summary>
		/// Null image bytes are skipped. The extension is replaced to match the re-encoded content,
		/// e.g. "A1/scan.png" becomes "A1/scan.jpg".
		/// </summary>
		private void AddImage(string filename, byte[]? image, List<DeviceDataFile> deviceFiles)
		{
			if (image != null)
			{
				deviceFiles.Add(new DeviceDataFile
				{
					Name = Path.ChangeExtension(filename, ".jpg"),
					Bytes = ConvertToJpegIfNeeded(image),
				});
			}
		}

		/// <summary>
		/// Unpack a gar file container.
		/// </summary>
		/// <param name="container">Stream pointed at the file.</param>
		public static IList<DeviceDataFile> Unpack(Stream container)
		{
			var result = new List<DeviceDataFile>();
			// "\xca\xbc\xab\x01", version := signature >> 8, variant := signature & 255
			var signature = (uint)Read(container, ">L", 4)[0];
			var version = signature >> 8;
			var variant = signature & 255;

			// Records run to the end of the stream: name length, name, payload length, payload.
			// EnsureAvailable throws InvalidDataException if any length runs past the end.
			while (container.Position < container.Length)
			{
				// start of record, unpack filename
				var filenameLength = (uint)Read(container, ">L", 4)[0];
				// Decoded with Encoding.Default, the same encoding Pack uses for names.
				var filename = System.Text.Encoding.Default.GetString(Read(container, filenameLength));
				// unpack data
				var length = (uint)Read(container, ">L", 4)[0];
				var chunk = Read(container, length);
				// unpack flags, crc, timestamp etc.
				var chunkData =  StructConverter.Unpack(">HHLL", chunk.Take(12).ToArray());
				var headerLength = (ushort) chunkData[0];
				var flags = (ushort) chunkData[1];
				var timestamp = (uint) chunkData[2];


				// Flag 2 records hold uncompressed data after a 4-byte prefix; every other flag
				// value, including the 1 that Pack writes, takes the compressed branch.
				if (flags == 2)
				{
					// short record
					var pnr = new Marsaglia_xorshift_128(timestamp, (uint)chunkData[3]);
					// de-obfuscate the rest
					var unobfuscated = Deobfuscate_string(pnr, chunk.Skip(12).ToArray());
					// last remaining bytes are data
					result.Add(new DeviceDataFile
						{
							Name = filename,
							Bytes = unobfuscated.Skip(4).ToArray()
						}
					);
				}
				else
				{
					// long record
					var length2 = (uint)chunkData[3];
					// Seeded from the same two fields Pack used, so the generator replays Pack's
					// sequence; it must consume the 4 length bytes before the data bytes, as Pack
					// did, and the fourth field then caps Decompress.
					var pnr = new Marsaglia_xorshift_128(timestamp, length2);
					// de-obfuscate first 4 bytes
					var header = Deobfuscate_string(pnr, chunk.Skip(12).Take(4).ToArray());
					var uncompressed_length = (uint)StructConverter.Unpack(">L", header)[0];

					// de-obfuscate compressed data
					var compressed = Deobfuscate_string(pnr, chunk.Skip(16).ToArray());
					// decompress
					var decompressed = Decompress(compressed, (int)length2);

					result.Add(new DeviceDataFile
						{
							Name = filename,
							Bytes = decompressed
						}
					);
				}
			}

			// Entries keep container order, which decides which image becomes the main one when
			// several share a folder.
			return result;
		}

		/// <summary>
		/// Pack a list of device data files to .gar format.
		/// </summary>
		/// <param name="files"></param>
		public static MemoryStream Pack(IList<DeviceDataFile> files)
		{
			var result = new MemoryStream();
			// leaveOpen keeps result open after the writer is disposed at method exit, so the
			// stream can be returned.
			using var bw = new BinaryWriter(result, System.Text.Encoding.UTF8, true);
			// signature
			bw.Write(new byte[] { 0xCA, 0xBC, 0xAB, 0x01 });
			foreach (var file in files)
			{
				var name_bytes = System.Text.Encoding.Default.GetBytes(file.Name);

				// start of chunk
				Write(result, new object[] { name_bytes.Length });
				bw.Write(name_bytes);
				var bytes = file.Bytes;
				// Compressed before the record length is written, since that length depends on the
				// compressed size.
				var compressed = Compress(bytes);
				// The 16 covers the 12-byte field block and the 4-byte shifted length ahead of the
				// compressed data; e.g. 100 compressed bytes give 116.
				Write(result, new object[] { (uint)(16 + compressed.Length)});

				// Only the low 16 bits are kept, so the timestamp is 0 to 65535; together with the
				// data length it seeds the generator.
				var timestamp = (GetTicksOverride?.Invoke() ?? DateTime.Now.Ticks) & 0xFFFF;
				// Header length 12 and flag 1 select Unpack's compressed branch; the fourth field
				// holds the uncompressed length, which Unpack passes to Decompress as its cap.
				var chunkData = new object[] { (ushort)12, (ushort) 1, (uint) timestamp, (uint) bytes.Length};
				bw.Write(StructConverter.Pack(chunkData));

				// obfuscate and write header and data
				var pnr = new Marsaglia_xorshift_128((uint) timestamp, (uint) bytes.Length);
				// The length is shifted first and the compressed data second, continuing one
				// generator; Unpack consumes it in the same order.
				var header = StructConverter.Pack(new object[] { (uint)bytes.Length });
				bw.Write(Obfuscate_string(pnr, header));
				bw.Write(Obfuscate_string(pnr, compressed));
			}

			return result;
		}

		/// <summary>
		/// Reads exactly length bytes after the bounds check and converts them with StructConverter
		/// according to format.
		/// </summary>
		private static object[] Read(Stream container, string format, uint length)
		{
			EnsureAvailable(container, length);
			var bytes = new byte[length];
			container.Read(bytes, 0, bytes.Length);
			return StructConverter.Unpack(format, bytes);
		}

		private static byte[] Read(Stream container, uint length)
		{
			EnsureAvailable(container, length);
			var bytes = new byte[length];
			container.Read(bytes, 0, bytes.Length);
			return bytes;
		}

		/// <summary>
		/// Throws when fewer than length bytes remain; e.g. with Length 100, Position 96 and length
		/// 8 it throws, since only 4 bytes remain.
		/// </summary>
		private static void EnsureAvailable(Stream container, uint length)
		{
			if (length > container.Length - container.Position)
				throw new InvalidDataException("Record length exceeds the remaining data in the container.");
		}

		/// <summary>
		/// Packs the values with StructConverter and returns how many bytes were written.
		/// </summary>
		private static int Write(Stream container, object[] items)
		{
			var bytes = StructConverter.Pack(items);
			container.Write(bytes, 0, bytes.Length);
			return bytes.Length;
		}

		private static void Write(Stream container, byte[] dataChunk)
		{
			container.Write(dataChunk, 0, dataChunk.Length);
		}

		/// <summary>
		/// Subtracts one generator output from each byte modulo 256, undoing the addition below;
		/// e.g. byte 0x05 with output 0x1F5 gives 0x10.
		/// </summary>
		private static byte[] Deobfuscate_string(Marsaglia_xorshift_128 pnr, byte[] obfuscated)
		{
			var result = new byte[obfuscated.Length];

			for (var i = 0; i < obfuscated.Length; i++)
				result[i] = (byte)((obfuscated[i] - pnr.Next()) & 0xFF);

			return result;
		}

		/// <summary>
		/// Adds one generator output to each byte modulo 256, so only the output's low byte matters
		/// and the generator advances by the array length; e.g. 0x10 with output 0x1F5 gives 0x05.
		/// </summary>
		private static byte[] Obfuscate_string(Marsaglia_xorshift_128 pnr, byte[] unobfuscated)
		{
			var result = new byte[unobfuscated.Length];

			for (var i = 0; i < unobfuscated.Length; i++)
				result[i] = (byte) ((unobfuscated[i] + pnr.Next()) & 0xFF);

			return result;
		}

		/// <summary>
		/// Inflates at most length bytes in 80 KB steps and stops early if the inflater yields
		/// nothing, so the result can be shorter than length. A negative length, e.g. a fourth
		/// field above int.MaxValue after the cast, throws.
		/// </summary>
		private static byte[] Decompress(byte[] input, int length)
		{
			using var source = new MemoryStream(input);
			using var inflater = new InflaterInputStream(source);
			if (length < 0)
				throw new InvalidDataException("Invalid uncompressed length.");

			using var output = new MemoryStream();
			var buffer = new byte[81920];
			var remaining = length;
			while (remaining > 0)
			{
				var count = inflater.Read(buffer, 0, Math.Min(buffer.Length, remaining));
				if (count <= 0)
					break;
				output.Write(buffer, 0, count);
				remaining -= count;
			}

			return output.ToArray();
		}

		/// <summary>
		/// Finish writes the final deflate block before ToArray reads the underlying stream; both
		/// streams are disposed only after that.
		/// </summary>
		private static byte[] Compress(byte[] buffer)
		{
			using var stream = new MemoryStream(buffer.Length);
			using var deflater = new DeflaterOutputStream(stream);
			deflater.Write(buffer, 0, buffer.Length);
			deflater.Flush();
			deflater.Finish();
			return stream.ToArray();
		}

		#endregion
	}

	/// <summary>
	/// A variant of <see cref="SeawardGarFormat"/> which does not have an extension. This handles a specific use-case
	/// where one piece of software processes the file and normalises its name but all the other pieces of Seaward software
	/// require it without an extension. See #180 for more context.
	/// </summary>
	public class SeawardGarFormatNoExtension : SeawardGarFormat
	{
		[Obsolete("Do not use the parameterless constructor - this is here for reflection only.")]
		public SeawardGarFormatNoExtension()
		{
		}

		public SeawardGarFormatNoExtension(SeawardBaseFormatSettings settings) : base(settings)
		{
		}

		/// <summary>
		/// All reading and writing is inherited; only the name Write produces changes.
		/// </summary>
		public override string FileExtension => "";
	}

	/// <summary>
	/// Holds four 32-bit words of state. Pack and Unpack seed x and y from the timestamp and length
	/// and leave z and w at their defaults, so equal seeds give equal sequences.
	/// </summary>
	public class Marsaglia_xorshift_128
	{
		private uint x;
		private uint y;
		private uint z;
		private uint w;

		public Marsaglia_xorshift_128(uint x = 123456789U, uint y = 362436069U, uint z = 521288629U, uint w = 88675123U)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		/// <summary>
		/// Each call shifts the words down one place, derives a new w from the old x and w, and
		/// returns that w.
		/// </summary>
		public uint Next()
		{
			var t = (this.x ^ (this.x << 11)) & uint.MaxValue;
			this.x = this.y;
			this.y = this.z;
			this.z = this.w;
			this.w = this.w ^ (this.w >> 19) ^ (t ^ (t >> 8));
			return this.w;
		}
	}
}
