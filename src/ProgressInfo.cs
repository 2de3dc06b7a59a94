/*
 * Carries one progress snapshot from the transfer callback to the worker's progress handler; the
 * text fields read "0" until set.
 */
using System;

using FTPS.Client;

namespace FTPManager
{
    public class ProgressInfo
    {
        public int nFilePercentage = 0;
        public String sLocalFileName;
        public String sRemoteFileName;
        public String sTransferRate = "0";
        public String sTimeLeft = "0";
        public String sProgressMessage = "0";
        public ETransferActions enumTransferAction;

    }
}
