/*
 * Carries a version file's content as a stream together with its file name.
 */
#region Usings

using System.IO;
#endregion

namespace Renlaza.MultiTenant.Databases
{
    public class DatabaseVersionFileInfo
    {
        #region Public Members

        public Stream Data { get; set; }

        public string FileName { get; set; }
        #endregion
    }
}
