/*
 * Pairs a version string with a list of script strings for that version.
 */
#region Usings

using System.Collections.Generic;
#endregion

namespace Renlaza.MultiTenant.Databases.Models
{
    public class DatabaseVersionScriptsModel
    {
        #region Public Members

        public List<string> Scripts { get; set; }

        public string Version { get; set; }
        #endregion
    }
}
