/*
 * Starts a program through the shell as an episode action: the two-argument call passes a fixed
 * install path to the three-argument call, which launches it only if that file exists.
 */
using System.Diagnostics;
using mmCore.Classes;
using mmCore.Interfaces;
using System.IO;

namespace mmJdownloaderExtension
{
	public class JdownloaderExtension : IEpisodeExtension
	{
		const string _mDefaultJdownloaderLocation = @"C:\Program Files (x86)\JDownloader\JDownloader.exe";

		private static void ExecuteProcess(string str)
		{
			Process process = new Process();
			process.StartInfo.FileName = str;
			process.StartInfo.UseShellExecute = true;
			process.Start();
		}
		#region IEpisodeExtension Members

		public void Execute(Movie movie, Episode ep, object arg)
		{
			// A non-string arg becomes null here, so it returns silently just like a missing file.
			string fileLocation = arg as string;

			if (string.IsNullOrEmpty(fileLocation) || !File.Exists(fileLocation))
				return;

			ExecuteProcess(fileLocation);
		}

		public void Execute(Movie movie, Episode ep)
		{
			Execute(movie, ep, _mDefaultJdownloaderLocation);
		}

		public string Title
		{
			get { return "Open JDownloader now!"; }
		}

		#endregion
	}
}
