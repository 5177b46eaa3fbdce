/*
 * Packs the app's local data into one zip and offers it for saving. StartExport stores the
 * configuration name for the worker and runs ExportAppDataThread in the background. That thread
 * pauses synchronization and connection monitoring, then CollectExportData fills a fresh export
 * directory, which is zipped into the temp directory and then deleted. ExportAppDataThreadFinish
 * restarts services and either shows the error or hands the zip to the platform save handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AldeLin.Login;
using AldeLin.Offline;
using AldeLin.Resources.Strings;
using AldeLin.Synchronization;
using AldeLin.Utils.BackgroundWorkHelper;
using AldeLin.ViewModelController;
using AldeLin.WebService;

namespace AldeLin.Utils
{
	public class AppDataExporter
	{
		public const string DIR_NAME = "Export";

		const string FILE_NAME = "AldeLin.zip";

		IFileHelper _FileHelper;
		
		/// <summary>
		/// Set by StartExport before the background work starts and read on the worker thread by
		/// CollectExportData.
		/// </summary>
		string _ConfigurationName;

		bool _IsSynchronizationPageOpen;

		public AppDataExporter(IFileHelper fileHelper, bool isSynchronizationPageOpen)
		{
			_FileHelper = fileHelper;
			
			_IsSynchronizationPageOpen = isSynchronizationPageOpen;
		}

		public void StartExport(IProgressView progressView,
		                        MNRect buttonRect,
		                        string configurationName)
		{
			_ConfigurationName = configurationName;
			
			// The worker's returned zip path and any exception it throws are both passed to the
			// finish callback, which also gets the button rectangle for placing the save UI.
			BackgroundWorkStarter.StartWithRet<string>(
				progressView,
				ExportAppDataThread,
				(ex, zipFilePath) => ExportAppDataThreadFinish(ex, zipFilePath, buttonRect));
		}

		private string ExportAppDataThread(IProgressView progressView)
		{
			progressView.ProgressMessage = Strings.PLEASE_WAIT;
			
			// With an active session, synchronization is stopped without logout and the thread
			// blocks on the stop event, so no sync writes files while they are being copied.
			if (SessionManager.Instance != null)
			{
				BSState bsState;
				var stopEvent = BackgroundSynchronizerHelper.Stop(logoutNeeded: false, out bsState);					
				ConnectionStateMonitor.Instance.Stop();
				stopEvent.WaitOne();
			}

			var exportDir = CollectExportData();

			var zipFileDir = _FileHelper.GetTempDirectory();
			var zipFileName = FILE_NAME;

			// The zip is written into the temp directory, beside the folders CollectExportData
			// copies out of it.
			MNPlatform.Inst.CompressionHelper.Compress(exportDir, zipFileDir, zipFileName);

			MNPlatform.Inst.SystemFileHelper.DeleteDirectory(exportDir);

			return MNPlatform.Inst.SystemFileHelper.CombinePath(zipFileDir, zipFileName);
		}

		private void ExportAppDataThreadFinish(Exception ex,
		                                       string zipFilePath,
		                                       MNRect buttonRect)
		{
			// Services restart before the error check, so they resume whether the export failed or
			// succeeded.
			SuspendHandler.StartServices(_IsSynchronizationPageOpen);
			if (ex != null)
			{
				MNPlatform.Inst.MessageBoxHelper.ShowError(ex.Message, null);
				return;
			}

			MNPlatform.Inst.FileOpenSaveHandler.SaveFile(zipFilePath, FILE_NAME, buttonRect);
		}

		string CollectExportData()
		{
			var exportDir = _FileHelper.GetExportDir();
			
			// Removing any earlier export first means files from a previous run never end up in
			// the new zip.
			if (MNPlatform.Inst.SystemFileHelper.IsDirecoryExists(exportDir))
			{
				MNPlatform.Inst.SystemFileHelper.DeleteDirectory(exportDir);
			}
			
			// The temp subdirectories are listed before the export directory is created, and this
			// list drives CopyTempDirectory.
			var tempDirs = MNPlatform.Inst.SystemFileHelper.GetDirectories(
				_FileHelper.GetTempDirectory(), "*");

			MNPlatform.Inst.SystemFileHelper.CreateDirectory(exportDir);
			
			var dirWithCurrentConfig = _FileHelper.GetExportConfigDir();

			MNPlatform.Inst.SystemFileHelper.CopyDirectory(
				_FileHelper.GetCurrentLoginConfigDir(), dirWithCurrentConfig);

			CopyTempDirectory(tempDirs, dirWithCurrentConfig);
			
			var filesToCopy = new List<string>();

			// Files matching these patterns are taken from the location GetFiles resolves for a
			// null directory and copied under the same relative name inside the export directory.
			filesToCopy.AddRange(MNPlatform.Inst.SystemFileHelper.GetFiles(null, "*appsettings.*"));
				
			filesToCopy.AddRange(MNPlatform.Inst.SystemFileHelper.GetFiles(null, "AldeLinTrace*"));
			
			foreach (var fileToCopy in filesToCopy)
			{
				MNPlatform.Inst.SystemFileHelper.CopyFile(fileToCopy,
				                                          MNPlatform.Inst.SystemFileHelper.CombinePath(exportDir, fileToCopy));
			}
			
			// Login configuration data for the chosen configuration name is added last, directly
			// into the export directory.
			LoginConfigurationManager.Instance.Export(exportDir, _ConfigurationName);

			return exportDir;
		}

		void CopyTempDirectory(List<string> tempDirs, string dirWithCurrentConfig)
		{
			// Builds a copy of the temp directory inside the configuration folder, cleared first
			// so stale content from earlier runs is dropped.
			var dirInDirWithCurrentConfig = MNPlatform.Inst.SystemFileHelper.CombinePath(
				dirWithCurrentConfig, _FileHelper.GetTempDirectory());
			
			if (MNPlatform.Inst.SystemFileHelper.IsDirecoryExists(dirInDirWithCurrentConfig))
			{
				MNPlatform.Inst.SystemFileHelper.DeleteDirectory(dirInDirWithCurrentConfig);
			}
			
			MNPlatform.Inst.SystemFileHelper.CreateDirectory(dirInDirWithCurrentConfig);

			foreach (var tempDir in tempDirs)
			{
				MNPlatform.Inst.SystemFileHelper.CopyDirectory(
					MNPlatform.Inst.SystemFileHelper.CombinePath(_FileHelper.GetTempDirectory(), tempDir),
					MNPlatform.Inst.SystemFileHelper.CombinePath(dirInDirWithCurrentConfig, tempDir));
			}
			
			// The generated JavaScript template is copied only if it exists, so an export without
			// one still succeeds.
			var jsInterface = JavaScriptExecutor.GetGeneratedTemplatePath(_FileHelper);

			if (MNPlatform.Inst.SystemFileHelper.IsFileExists(jsInterface))
			{
				MNPlatform.Inst.SystemFileHelper.CopyFile(jsInterface,
				                                          MNPlatform.Inst.SystemFileHelper.CombinePath(dirWithCurrentConfig, jsInterface));
			}
		}
	}
}
