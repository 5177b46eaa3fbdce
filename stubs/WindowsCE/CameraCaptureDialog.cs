// Stand-in for Microsoft.WindowsMobile.Forms.CameraCaptureDialog (Windows Mobile): the camera dialog.
// This machine has no camera: the picture "taken" is the file that the setting ALDELIN_CAMERA_IMAGE
// (environment variable) names; it is copied to InitialDirectory\DefaultFileName. With no such file the
// dialog is cancelled.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Microsoft.WindowsMobile.Forms
{
    public enum CameraCaptureMode
    {
        Still = 0,
        VideoOnly = 1,
        VideoWithAudio = 2
    }

    public enum CameraCaptureStillQuality
    {
        Default = 0,
        Low = 1,
        Normal = 2,
        High = 3
    }

    public class CameraCaptureDialog : IDisposable
    {
        public Control Owner { get; set; }
        public string Title { get; set; }
        public CameraCaptureMode Mode { get; set; }
        public CameraCaptureStillQuality StillQuality { get; set; }
        public Size Resolution { get; set; }
        public string InitialDirectory { get; set; }
        public string DefaultFileName { get; set; }
        public string FileName { get; private set; }

        public DialogResult ShowDialog()
        {
            string source = Environment.GetEnvironmentVariable("ALDELIN_CAMERA_IMAGE");
            if (string.IsNullOrEmpty(source) || !File.Exists(source))
                return DialogResult.Cancel;
            string target = Path.Combine(InitialDirectory ?? Path.GetTempPath(), DefaultFileName ?? Path.GetFileName(source));
            File.Copy(source, target, true);
            FileName = target;
            return DialogResult.OK;
        }

        public void Dispose()
        {
        }
    }
}
