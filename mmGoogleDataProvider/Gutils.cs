/*
 * Holds the names shared by the Google provider, plus the base64 and zip helpers it builds on. The
 * encode helpers turn bytes into base64 text and the decode helpers reverse them; the UTF-8
 * variants move between that text and bytes. CompressFile and ExtractZipFile write and read a zip
 * with a single entry. EncodeStream chains the stream compressor with base64, and DecodeStream
 * undoes that by decoding the base64 and extracting the lone entry.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using mmCore.Common;

namespace mmGoogleDataProvider
{
	public class Gutils
	{
		/// <summary>
		/// Title of the uploaded document, matched exactly when it is looked up.
		/// </summary>
		public const string DataFileName = "mmanagerdatafile";
		public const string ServiceName = "MovieManager";
		/// <summary>
		/// A relative path, so the temporary file lands in the working directory. It is also the
		/// zip entry name that readers look up.
		/// </summary>
		public const string TempDataFile = @"tempmmanager.txt";

		public static string EncodeTo64(string toEncode)
		{
			var toEncodeAsBytes = System.Text.Encoding.UTF8.GetBytes(toEncode);
			return EncodeTo64(toEncodeAsBytes);
		}

		/// <summary>
		/// Base64 adds four characters for every three bytes, so a 300-byte zip becomes 400 bytes
		/// of ASCII text.
		/// </summary>
		public static byte[] EncodeTo64ByteArray(byte[] toEncode)
		{
			var returnValue = Convert.ToBase64String(toEncode);
			return System.Text.Encoding.UTF8.GetBytes(returnValue);
		}

		public static string EncodeTo64(byte[] toEncode)
		{
			return Convert.ToBase64String(toEncode);
		}

		public static string DecodeFrom64(string encodedData)
		{
			var encodedDataAsBytes = Convert.FromBase64String(encodedData);
			return System.Text.Encoding.UTF8.GetString(encodedDataAsBytes);
		}

		public static byte[] DecodeFrom64ToByteArray(string encodedData)
		{
			return Convert.FromBase64String(encodedData);
		}

		public static byte[] DecodeFrom64ToByteArray(byte[] encodedData)
		{
			return Convert.FromBase64String(System.Text.Encoding.UTF8.GetString(encodedData));
		}

		/// <summary>
		/// Returns false without creating the output when the input is missing. The entry name
		/// comes from the input path, so zipping TempDataFile stores an entry with that same name.
		/// </summary>
		public static bool CompressFile(string inputFile, string outputFile)
		{
			if (!File.Exists(inputFile))
			{
				return false;
			}
			using (var s = System.IO.File.Create(outputFile))
			{
				var zipStream = new ZipOutputStream(s);
				zipStream.SetLevel(9);  //9 being the highest level of compression

				var fi = new FileInfo(inputFile);
				string entryName = ZipEntry.CleanName(inputFile);
				var newEntry = new ZipEntry(entryName) { DateTime = fi.LastWriteTime, Size = fi.Length };
				zipStream.PutNextEntry(newEntry);

				var buffer = new byte[4096];
				using (FileStream streamReader = File.OpenRead(inputFile))
				{
					ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(streamReader, zipStream, buffer);
				}
				zipStream.CloseEntry();

				zipStream.IsStreamOwner = true;	// Makes the Close also Close the underlying stream
				zipStream.Close();
			}
			return true;
		}

		/// <summary>
		/// Reports a null or unreadable input and returns Stream.Null for it. Reading Length needs
		/// a seekable input, and copying starts from the input's current position.
		/// </summary>
		public static Stream CompressFile(Stream inputFile)
		{
			if (inputFile == null || !inputFile.CanRead)
			{
				ExceptionManager.ReportError(new Exception("Cannot read input stream."));
				return Stream.Null;
			}
			var result = new MemoryStream();

			var zipStream = new ZipOutputStream(result);
			zipStream.SetLevel(9);  //9 being the highest level of compression

			var newEntry = new ZipEntry(TempDataFile) { DateTime = DateTime.Now, Size = inputFile.Length };
			zipStream.PutNextEntry(newEntry);

			var buffer = new byte[4096];
			ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(inputFile, zipStream, buffer);
			zipStream.CloseEntry();

			zipStream.IsStreamOwner = false;	// Keeps the MemoryStream open when the zip stream is closed
			// Closing writes the end of the archive; callers read it from its start.
			zipStream.Close();
			result.Seek(0, SeekOrigin.Begin);
			return result;
		}

		/// <summary>
		/// An archive whose entry count is not one, including an empty one, is reported and gives
		/// Stream.Null. Otherwise the lone entry's stream is returned, still backed by the archive.
		/// </summary>
		public static Stream ExtractZipFile(Stream inStream)
		{
			var zip = new ZipFile(inStream);
			if (zip.Count != 1)
			{
				ExceptionManager.ReportError(new Exception("Zip archive contains more than 1 file."));
				return Stream.Null;
			}

			if (!zip[0].IsFile)
			{
				ExceptionManager.ReportError(new Exception("Zip archive doesn't contain any file."));
				return Stream.Null;
			}

			Stream result = zip.GetInputStream(zip[0]);

			zip.IsStreamOwner = true;	// Makes the Close also Close the underlying stream

			return result;
		}

		/// <summary>
		/// Any exception is reported and gives Stream.Null. The returned stream is positioned after
		/// its last written byte.
		/// </summary>
		public static Stream EncodeStream(Stream strin)
		{
			try
			{
				var result = new MemoryStream();
				// The compressed stream is disposed at the end of this block, which is why its bytes
				// are copied out first.
				using (var compressedStream = CompressFile(strin))
				{
					var data = new byte[compressedStream.Length];
					compressedStream.Read(data, 0, (int) compressedStream.Length);

					var res = EncodeTo64ByteArray(data);

					result.Write(res, 0, res.Length);
					return result;
				}
			}
			catch (Exception ex)
			{
				ExceptionManager.ReportError(ex);
				return Stream.Null;
			}
		}
		/// <summary>
		/// Reads strin from its current position, treats its bytes as UTF-8 base64 text, and unzips
		/// the decoded archive. Any failure, including bad base64, is reported and gives
		/// Stream.Null.
		/// </summary>
		public static Stream DecodeStream(Stream strin)
		{
			try
			{
				var data = new byte[strin.Length];
				strin.Read(data, 0, (int)strin.Length);
				var result = DecodeFrom64ToByteArray(data);
				var str = new MemoryStream(result, false);
				return ExtractZipFile(str);
			}
			catch (Exception ex)
			{
				ExceptionManager.ReportError(ex);
				return Stream.Null;
			}
		}
	}
}
