/*
 * Exports app data as one zip for the user to save. Work runs on a background thread: first it
 * stops synchronization and connection monitoring, then it stages the current login configuration,
 * settings files, trace files and the named configuration into an export folder. That folder is
 * compressed into the temp directory and deleted. On completion, services are restarted and the
 * user is shown either the error or a save prompt.
 */
using System;
using System.Collections.Generic;
using AldeLin.Login;
using AldeLin.Resources.Strings;
using AldeLin.Synchronization;
using AldeLin.ViewModelController;
using AldeLin.WebService;
using AldeLin.Utils.BackgroundWorkHelper;


namespace AldeLin.Utils
{
    public class AppDataExporter
    {
        public const string DIR_NAME = "Export";
        private const string FILE_NAME = "AldeLin.zip";

        private IFileHelper _FileHelper;
        private string _ConfigurationName;

        public AppDataExporter(IFileHelper fileHelper)
        {
            _FileHelper = fileHelper;
        }

        /// <summary>
        /// The configuration name is stored in a field because the background thread reads it later
        /// in `CollectExportData`.
        /// </summary>
        public void StartExport(IProgressView progressView, MNRect buttonRect, string configurationName)
        {
            _ConfigurationName = configurationName;
            
            BackgroundWorkStarter.StartWithRet(progressView, ExportAppDataThread, (ex, zipFilePath) => ExportAppDataThreadFinish(ex, zipFilePath, buttonRect));
        }

        private string ExportAppDataThread(IProgressView progressView)
        {
            progressView.ProgressMessage = Strings.PLEASE_WAIT;
            // Services are stopped only when a session exists. Waiting on the reset event ensures
            // synchronization has actually halted before files are copied.
            if (SessionManager.Instance != null)
            {
                BSState state;
                System.Threading.ManualResetEvent resetEvent = BackgroundSynchronizerHelper.Stop(false, out state);
                ConnectionStateMonitor.Instance.Stop();
                resetEvent.WaitOne();
            }

            string exportDirPath = CollectExportData();

            string destDirPath = _FileHelper.GetTempDirectory();
            string destFileName = FILE_NAME;
            MNPlatform.Inst.CompressionHelper.Compress(exportDirPath, destDirPath, destFileName);
            // The staging folder is removed once zipped; only the archive in the temp directory
            // remains.
            MNPlatform.Inst.SystemFileHelper.DeleteDirectory(exportDirPath);
            return MNPlatform.Inst.SystemFileHelper.CombinePath(destDirPath, destFileName);
        }

        private void ExportAppDataThreadFinish(Exception ex, string zipFilePath, MNRect buttonRect)
        {
            // Services restart whether or not the export failed, and even if none were stopped.
            SuspendHandler.StartServices();
            if (ex != null)
            {
                MNPlatform.Inst.MessageBoxHelper.ShowError(ex.Message, null);
            }
            else
            {
                MNPlatform.Inst.FileOpenSaveHandler.SaveFile(zipFilePath, FILE_NAME, buttonRect);
            }
        }

        private string CollectExportData()
        {
            string exportDir = _FileHelper.GetExportDir();

            // The export folder is recreated empty, so files from a previous export never end up
            // in the zip.
            if (MNPlatform.Inst.SystemFileHelper.IsDirecoryExists(exportDir))
                MNPlatform.Inst.SystemFileHelper.DeleteDirectory(exportDir);
            MNPlatform.Inst.SystemFileHelper.CreateDirectory(exportDir);
            string exportConfigDir = _FileHelper.GetExportConfigDir();
            MNPlatform.Inst.SystemFileHelper.CopyDirectory(_FileHelper.GetCurrentLoginConfigDir(), exportConfigDir);

            List<string> filesToCopy = new List<string>();
            filesToCopy.AddRange(MNPlatform.Inst.SystemFileHelper.GetFiles(null, "*appsettings.*"));
            filesToCopy.AddRange(MNPlatform.Inst.SystemFileHelper.GetFiles(null, "AldeLinTrace*"));
            // Each matched path is combined onto the export folder as returned, so it keeps any
            // relative path it carries.
            foreach (string f in filesToCopy)
                MNPlatform.Inst.SystemFileHelper.CopyFile(f, MNPlatform.Inst.SystemFileHelper.CombinePath(exportDir, f));

            LoginConfigurationManager.Instance.Export(exportDir, _ConfigurationName);
            return exportDir;
        }
    }
}
