/*
 * Installs a downloaded update for the updater by launching Windows Installer on a single MSI
 * file. Init validates the task and stores the MSI path, which Execute later reads to start
 * msiexec in passive mode without a restart; the preparation and error hooks do nothing.
 */
using System.Diagnostics;
using System.IO;
using Microsoft.ApplicationBlocks.Updater;

namespace Solvatra.Setup.AutoUpdate
{
    public class NewMsiCmdLineProcessor : IActivationProcessor
    {
        private string msiFilePath;
        
        public void Init(UpdaterTask task)
        {
            // Exactly one file is accepted; it is treated as the MSI package and resolved against
            // the task's download folder.
            if (task.Files.Length != 1)
            {
                throw new ApplicationUpdaterException("NewMsiCmdLineProcessor:: Task has challenges in it " + task);
            }

            msiFilePath = Path.Combine(task.DownloadFilesBase, task.Files[0]);

            if (!File.Exists(msiFilePath))
            {
                throw new ApplicationUpdaterException("NewMsiCmdLineProcessor:: Msi file not found " + msiFilePath);
            }
        }

        void IActivationProcessor.PrepareExecution()
        {
        }

        void IActivationProcessor.Execute()
        {
            using (Process newMsi = new Process())
            {
                newMsi.StartInfo.FileName = "Msiexec.exe";
                string strCmdLine = string.Empty;
                    
                newMsi.StartInfo.Arguments = string.Format(" /passive /norestart /i \"{0}\" {1}", msiFilePath, strCmdLine);
                // Execution does not wait for the installer to exit; disposing the Process object
                // releases only its handle, not the started installer.
                newMsi.Start();
            }
        }

        void IActivationProcessor.OnError()
        {}
    }
}
