#region Usings

using System.Collections.Generic;
#endregion

namespace Renlaza.MultiTenant.Databases.Models
{
    public class DatabaseVersionScriptsModel
    {
        #region NunPublics Method

        public List<string> Scripts { get; set; }

        public string Version { get; set; }
        #endregion
    }
}
