using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Windows.Forms;

namespace ViewlineUtils;

/// <summary>
/// Downloads a zipped installer into a work folder, unpacks it there and starts the installer it
/// holds.
/// </summary>
public class RemoteInstaller
{
	private readonly string _workFolder;

	public RemoteInstaller(string workFolder)
	{
		_workFolder = workFolder;
	}

	/// <summary>
	/// With waitForExit the call returns once the installer has finished, so the caller can use
	/// what it installed. Failures are shown to the user, not thrown.
	/// </summary>
	public void InstallRemoteSetup(string url, bool waitForExit)
	{
		try
		{
			Directory.CreateDirectory(_workFolder);
			string zipFile = Path.Combine(_workFolder, Path.GetFileName(new Uri(url).LocalPath));
			using (WebClient client = new WebClient())
			{
				client.DownloadFile(url, zipFile);
			}
			string setupFolder = Path.Combine(_workFolder, Path.GetFileNameWithoutExtension(zipFile));
			if (Directory.Exists(setupFolder))
			{
				Directory.Delete(setupFolder, true);
			}
			ZipFile.ExtractToDirectory(zipFile, setupFolder);
			string[] setups = Directory.GetFiles(setupFolder, "*.exe", SearchOption.AllDirectories);
			if (setups.Length == 0)
			{
				throw new FileNotFoundException("The download holds no installer.");
			}
			using (Process setup = Process.Start(new ProcessStartInfo(setups[0]) { WorkingDirectory = setupFolder, UseShellExecute = false }))
			{
				if (waitForExit)
				{
					setup.WaitForExit();
				}
			}
		}
		catch (Exception ex)
		{
			MessageBox.Show("The installer could not be downloaded and started.\n\n" + ex.Message, "Install failed", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
		}
	}
}
