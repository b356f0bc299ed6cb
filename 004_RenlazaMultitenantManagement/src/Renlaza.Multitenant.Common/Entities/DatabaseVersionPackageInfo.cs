/*
 * Holds a packaged version file in memory as a byte array, with its name, a hash, its size and the
 * id of its version.
 */
#region Usings

#endregion

namespace Renlaza.MultiTenant.Databases
{
    public class DatabaseVersionPackageInfo
    {
        #region Public Members
        public byte[] File
        {
            get;
            set;
        }

        public string FileName
        {
            get;
            set;
        }

        public string Hash
        {
            get;
            set;
        }

        public long Size
        {
            get;
            set;
        }

        public int VersionId
        {
            get;
            set;
        }
        #endregion
    }
}
