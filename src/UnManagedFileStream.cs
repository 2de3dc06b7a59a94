using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace FTPManager
{
    /// <summary>
    /// Opens a local file for reading as a COM IStream and tells its size.
    /// </summary>
    class UnManagedFileStream
    {
        private string sFilePath;
        private FileStream oStream;

        public UnManagedFileStream(string sPath)
        {
            sFilePath = sPath;
        }

        /// <summary>
        /// Returns an IStream over the opened file, or null when the path is not a file that can
        /// be opened.
        /// </summary>
        public IStream oCreateFileStream()
        {
            try
            {
                oStream = new FileStream(sFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                return new ComFileStream(oStream);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Closes the file that oCreateFileStream opened, if it opened one.
        /// </summary>
        public void vCloseFileStream()
        {
            if (oStream != null)
                oStream.Close();
        }

        /// <summary>
        /// The file's length in bytes, 0 for a folder; throws for a path that does not exist.
        /// </summary>
        public long lGetFileSize()
        {
            if (Directory.Exists(sFilePath))
                return 0;
            return new FileInfo(sFilePath).Length;
        }

        private class ComFileStream : IStream
        {
            private FileStream oStream;

            public ComFileStream(FileStream oFileStream)
            {
                oStream = oFileStream;
            }

            public void Read(byte[] pv, int cb, IntPtr pcbRead)
            {
                int nRead = oStream.Read(pv, 0, cb);
                if (pcbRead != IntPtr.Zero) Marshal.WriteInt32(pcbRead, nRead);
            }

            public void Write(byte[] pv, int cb, IntPtr pcbWritten)
            {
                throw new NotSupportedException();
            }

            public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
            {
                long lPosition = oStream.Seek(dlibMove, (SeekOrigin)dwOrigin);
                if (plibNewPosition != IntPtr.Zero) Marshal.WriteInt64(plibNewPosition, lPosition);
            }

            public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag)
            {
                pstatstg = new System.Runtime.InteropServices.ComTypes.STATSTG { type = 2, cbSize = oStream.Length, pwcsName = oStream.Name };
            }

            public void SetSize(long libNewSize) { throw new NotSupportedException(); }
            public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) { throw new NotSupportedException(); }
            public void Commit(int grfCommitFlags) { }
            public void Revert() { throw new NotSupportedException(); }
            public void LockRegion(long libOffset, long cb, int dwLockType) { throw new NotSupportedException(); }
            public void UnlockRegion(long libOffset, long cb, int dwLockType) { throw new NotSupportedException(); }
            public void Clone(out IStream ppstm) { throw new NotSupportedException(); }
        }
    }
}
