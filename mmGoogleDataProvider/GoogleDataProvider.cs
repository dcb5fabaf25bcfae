/*
 * Stores the movie list as one document in a Google Documents account and reads it back. Both
 * public methods read "user:password" text from their stream, sign in, and look for the newest
 * document with the fixed data title. Saving writes the list as XML to a temporary file, zips it,
 * writes the zip as base64 text and uploads that, deleting the older document afterwards. Reading
 * downloads the document, recovers the base64 text from the returned markup, unzips it and parses
 * the XML through XmlDataProvider.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using Google.GData.Client;
using Google.GData.Documents;
using mmCore.Classes;
using mmCore.Common;
using mmCore.Interfaces;
using mmXmlDataProvider;

namespace mmGoogleDataProvider
{
	public class GoogleDataProvider : IDataProvider
	{
		/// <summary>
		/// Splits only at the first colon, so "user:pa:ss" gives ("user", "pa:ss"). Text with no
		/// colon gives null, and both callers then stop before contacting the service.
		/// </summary>
		private static Tuple<string, string> GetUserAndPass(string arg)
		{
			var info = arg.Split(new []{ ':' }, 2);
			if (info.Length != 2)
			{
				return null;
			}
			return new Tuple<string, string>(info[0], info[1]);
		}

		/// <summary>
		/// Queries by exact title. When several documents share it, the one updated most recently
		/// wins. Null means no catalogue is stored yet.
		/// </summary>
		private static AtomEntry GetDataAtomEntry(DocumentsService ds)
		{
			var query = new DocumentsListQuery{Title = Gutils.DataFileName, TitleExact = true};
			var f = ds.Query(query);
			if (f == null || f.Entries == null || f.Entries.Count < 1)
			{
				return null;
			}
			return f.Entries.ToList().OrderByDescending(doc => doc.Updated).First();
		}

		/// <summary>
		/// Drops every character from a '&lt;' up to the next '&gt;', brackets included, so
		/// "&lt;p&gt;QUJD&lt;/p&gt;" becomes "QUJD". The buffer is as long as the source and at
		/// most one character is copied per input character, so it cannot overflow.
		/// </summary>
		private static string StripTagsCharArray(string source)
		{
			char[] array = new char[source.Length];
			int arrayIndex = 0;
			bool inside = false;

			for (int i = 0; i < source.Length; i++)
			{
				char let = source[i];
				if (let == '<')
				{
					inside = true;
					continue;
				}
				if (let == '>')
				{
					inside = false;
					continue;
				}
				if (!inside)
				{
					array[arrayIndex] = let;
					arrayIndex++;
				}
			}
			return new string(array, 0, arrayIndex);
		}

		/// <summary>
		/// Returns an empty list when no document exists yet, after seeding one. Returns null when
		/// the credentials text is malformed, when no data file is extracted, or when any step
		/// throws. Otherwise it returns the parsed list.
		/// </summary>
		public List<Movie> ReadMovies(Stream str)
		{
			try
			{
				var sr = new StreamReader(str);
				string argumentString = sr.ReadToEnd();
				var userInfo = GetUserAndPass(argumentString);
				if (userInfo == null)
				{
					return null;
				}
				var ds = new DocumentsService(Gutils.ServiceName);
				ds.setUserCredentials(userInfo.Item1, userInfo.Item2);

				var entry = GetDataAtomEntry(ds);
				if (entry == null)
				{
					// Seeds the account with an empty catalogue so later reads find a document.
					// The empty list is returned whether or not the upload happens.
					var p = new XmlDataProvider();
					p.SaveMovies(Gutils.TempDataFile, new List<Movie>());

					var b64Name = string.Format("{0}.b64.txt", Gutils.TempDataFile);
					if (ProcessFile(Gutils.TempDataFile, b64Name))
					{

						ds.UploadDocument(b64Name, Gutils.DataFileName);
						File.Delete(Gutils.TempDataFile);
					}
					return new List<Movie>();
				}

				Stream res = ds.Query(new Uri(entry.Content.AbsoluteUri));

				var reader = new StreamReader(res);
				var p1 = new XmlDataProvider();

				string content = reader.ReadToEnd();
				reader.Close();	// Also closes the downloaded response stream

				// The download is markup around the base64 text. Tags are removed, entities are
				// decoded, and only what follows the last '}' is kept; with no '}', LastIndexOf
				// gives -1 and the whole string is kept.
				content = StripTagsCharArray(content);
				content = HttpUtility.HtmlDecode(content);
				content = content.Substring(content.LastIndexOf("}") + 1);

				var zipFileName = string.Format("{0}.zip", Gutils.TempDataFile);
				var data = Gutils.DecodeFrom64ToByteArray(content);
				using(var f = new FileStream(zipFileName, FileMode.Create))
				{
					f.Write(data, 0, data.Length);
				}
				using (var zf = new ICSharpCode.SharpZipLib.Zip.ZipFile(zipFileName))
				{
					// The entry is looked up by the same name CompressFile gives it when zipping
					// TempDataFile.
					var ze = zf.GetEntry(Gutils.TempDataFile);
					if (ze != null && ze.IsFile)
					{
						using (var zs = zf.GetInputStream(ze))
						using (var outFile = new FileStream(Gutils.TempDataFile, FileMode.Create))
						{
							ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(zs, outFile, new byte[4096]);
						}
					}
				}
				if (File.Exists(Gutils.TempDataFile))
				{
					using (var f2 = new FileStream(Gutils.TempDataFile, FileMode.Open))
					{
						var sr2 = new StreamReader(f2);
						string output = sr2.ReadToEnd();

						byte[] bts = System.Text.Encoding.UTF8.GetBytes(output);
						Stream buff = new MemoryStream(bts);
						return p1.ReadMovies(buff);
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionManager.ReportError(ex);
				return null;
			}
			return null;
		}

		public bool SaveMovies(Stream str, List<Movie> aMovies)
		{
			var sr = new StreamReader(str);
			string argumentString = sr.ReadToEnd();
			var userInfo = GetUserAndPass(argumentString);
			if (userInfo == null)
			{
				return false;
			}
			var b64Name = string.Format("{0}.b64.txt", Gutils.TempDataFile);
			try
			{
				var ds = new DocumentsService(Gutils.ServiceName);
				ds.setUserCredentials(userInfo.Item1, userInfo.Item2);

				var entry = GetDataAtomEntry(ds);

				var p = new XmlDataProvider();
				// A list that cannot be written leaves an older tempmmanager.txt, which must not be
				// uploaded.
				if (!p.SaveMovies(Gutils.TempDataFile, aMovies) || !ProcessFile(Gutils.TempDataFile, b64Name))
				{
					return false;
				}
				ds.UploadDocument(b64Name, Gutils.DataFileName);
				if (entry != null)
				{
					// The old copy is removed only once the new one is uploaded, so a failed save
					// keeps the stored catalogue.
					entry.Delete();
				}
			}
			catch (Exception ex)
			{
				// A refused sign-in or a failed upload is reported; it must not end the process
				// from the worker thread that saves on closing.
				ExceptionManager.ReportError(ex);
				return false;
			}
			// Makes up to ten cleanup attempts, one second apart, while a delete throws. The
			// method reports success either way, because the upload has already finished.
			int tries = 0;
			while (tries < 10)
			{
				try
				{
					if (File.Exists(Gutils.TempDataFile))
					{
						File.Delete(Gutils.TempDataFile);
					}
					if (File.Exists(b64Name))
					{
						File.Delete(b64Name);
					}
				}
				catch (Exception)
				{
					tries++;
					System.Threading.Thread.Sleep(1000);
					continue;
				}
				break;
			}
			return true;
		}

		/// <summary>
		/// Writes tempDataFile to b64Name, zipped and then base64-encoded as UTF-8 text, with
		/// tempDataFile plus ".zip" as an intermediate file. Returns false if the source is missing
		/// or any step throws; a failure to delete the intermediate zip is ignored.
		/// </summary>
		private static bool ProcessFile(string tempDataFile, string b64Name)
		{
			if (!File.Exists(tempDataFile))
			{
				return false;
			}
			var zipName = string.Format("{0}.zip", tempDataFile);
			try
			{
				Gutils.CompressFile(tempDataFile, zipName);
				using (var f = File.OpenRead(zipName))
				{
					var data = new byte[f.Length];
					f.Read(data, 0, (int) f.Length);

					var encoded = Gutils.EncodeTo64(data);

					using (var b = new FileStream(b64Name, FileMode.Create))
					{
						var encoding = new System.Text.UTF8Encoding();
						var input = encoding.GetBytes(encoded);

						b.Write(input, 0, input.Length);
					}
				}
			}
			catch (Exception)
			{
				return false;
			}
			try
			{
				File.Delete(zipName);
			}
			catch
			{
			}
			return true;
		}
	}
}
