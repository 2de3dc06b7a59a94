namespace FTPManager
{
    using FTPS.Client;
    using FTPManager.FTPHandler;
    using GenieLog;
    using System;
    using System.Linq;
    using System.Windows.Forms;
    using StringsResourceFile;

    /// <summary>
    /// Windows Form Main Class
    /// </summary>
    static class Program
    {
        #region Static Variables

        /// <summary>
        /// This stores GenieLog library object.
        /// </summary>
        public static Logger ologger = null;

        /// <summary>
        /// to determine whether to open Upload window or 
        /// check connection window
        /// </summary>
        private static bool bIsActionCheckConnection = false;

        /// <summary>
        /// Type handles various actions which can are done by this
        /// assembly. For e.g. upload data both S3 and FTp or 
        /// check connection
        /// </summary>
        private static ActionType enumActionType = ActionType.FTPCheckConnection;

        #endregion

        #region External

        /// <summary>
        /// Set by the -h switch; stays 0 when that switch is absent.
        /// </summary>
        public static int nParentHandle;

        #endregion

        #region Program Main Method

        /// <summary>
        /// Program Entry Point
        /// Steps :
        /// 1. Create GenieLog object. You can find the 
        ///    log file in the application directory.
        ///    The file name is ErrorLog.txt
        /// 2. check number of command line arguments 
        /// 3. Load Command Line Arguments
        /// 4. Run the upload window or the check connection window
        /// </summary>
        [STAThread]
        static void Main(string[] sArg)
        {

            // Visual styles and text rendering must be set before the first form is created.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            //Create Log object mProgram.ologger
            ologger = new Logger("FTPManager", new LogSettings(true, LogActionType.Insert, AppDomain.CurrentDomain.BaseDirectory + @"\ErrorLog.txt", true, true, true));

            //check number ofcommand line argument
            if (sArg.Length == 0)
                        return;

            //Get the arguments 
            vLoadCommandLineSettings(sArg);

            //check for ation type and create window
            if (enumActionType == ActionType.S3Upload || enumActionType == ActionType.FTPUpload)
                Application.Run(new frmUploadDialog(sArg));

            else
                Application.Run(new frmCheckConnection(sArg));
        }

        /// <summary>
        /// Method to read the action type and the parent window
        /// handle from the command line arguments
        /// </summary>
        /// <param name="args"></param>
        private static void vLoadCommandLineSettings(string[] args)
        {
            // Switches are read left to right and the last action switch wins, so -check must come
            // before -s3 to select the S3 connection check; "-s3 -check" ends as an FTP connection
            // check.
            for (int nArgumentIndex = 0; nArgumentIndex < args.Length; nArgumentIndex++)
            {
                switch (args[nArgumentIndex])
                {
                    case "-tu":
                        enumActionType = ActionType.FTPUpload;
                        break;
                    case "-check":
                        bIsActionCheckConnection = true;
                        enumActionType = ActionType.FTPCheckConnection;
                        break;
                    case "-s3":
                        // With no -check before it this selects S3 upload, so "-s3" alone runs the
                        // upload window.
                        enumActionType = bIsActionCheckConnection ? ActionType.S3CheckConnection : ActionType.S3Upload;
                        break;
                    case "-h":
                        // The value after -h is consumed and skipped; a missing or non-numeric
                        // value throws here and ends the program before any window opens.
                        nParentHandle = Convert.ToInt32(args[++nArgumentIndex]);
                        break;
                    // Unknown arguments are ignored; the full array is still passed to the chosen
                    // window.
                    default: break;
                }
            }
        }

        #endregion

    }
}
