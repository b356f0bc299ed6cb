// Stand-in for IIS (Microsoft.Web.Administration): the sites, their applications (with application pool
// names) and virtual directories are kept in an XML file laid out like IIS's applicationHost.config, whose path is
// the appSetting "IisStateFile" (default: <temp>/windows-host/applicationHost.xml). A new ServerManager reads the
// file and CommitChanges writes it back; while the file does not exist the state is that of a fresh IIS install:
// the site "Default Web Site" with its root application "/" in the pool "DefaultAppPool". No web server runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class ServerManager : IDisposable
    {
        private static readonly object Sync = new object();

        public ServerManager()
        {
            lock (Sync)
            {
                var file = StateFile();
                Sites = File.Exists(file) ? SiteCollection.Read(XDocument.Load(file).Root) : SiteCollection.FreshInstall();
            }
        }

        public SiteCollection Sites { get; }

        /// <summary>
        /// Objects stay editable after a commit here, while in IIS a committed ServerManager's
        /// configuration becomes read-only and a new ServerManager is needed for further changes.
        /// </summary>
        public void CommitChanges()
        {
            lock (Sync)
            {
                var file = StateFile();
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                var temporary = file + ".tmp";
                new XDocument(new XElement("configuration", new XElement("system.applicationHost", Sites.Write()))).Save(temporary);
                if (File.Exists(file))
                    File.Replace(temporary, file, null);
                else
                    File.Move(temporary, file);
            }
        }

        public void Dispose()
        {
        }

        private static string StateFile()
        {
            var configured = ConfigurationManager.AppSettings["IisStateFile"];
            return string.IsNullOrWhiteSpace(configured)
                ? Path.Combine(Path.GetTempPath(), "windows-host", "applicationHost.xml")
                : Environment.ExpandEnvironmentVariables(configured);
        }
    }

    /// <summary>
    /// Sites can only be enumerated here, while the IIS SiteCollection also adds sites and looks
    /// them up by name.
    /// </summary>
    public sealed class SiteCollection : IEnumerable<Site>
    {
        private readonly List<Site> sites = new List<Site>();

        public IEnumerator<Site> GetEnumerator() => sites.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal static SiteCollection FreshInstall()
        {
            var result = new SiteCollection();
            var site = new Site("Default Web Site", "DefaultAppPool");
            site.Applications.Add("/", @"%SystemDrive%\inetpub\wwwroot");
            result.sites.Add(site);
            return result;
        }

        internal static SiteCollection Read(XElement root)
        {
            var result = new SiteCollection();
            foreach (var siteElement in root.Descendants("site"))
            {
                var site = new Site((string)siteElement.Attribute("name"),
                    (string)siteElement.Element("applicationDefaults")?.Attribute("applicationPool"));
                foreach (var applicationElement in siteElement.Elements("application"))
                    site.Applications.Read(applicationElement);
                result.sites.Add(site);
            }
            return result;
        }

        internal XElement Write()
        {
            return new XElement("sites", sites.Select(site => new XElement("site",
                new XAttribute("name", site.Name),
                site.Applications.Select(application => application.Write()),
                new XElement("applicationDefaults", new XAttribute("applicationPool", site.ApplicationDefaults.ApplicationPoolName ?? string.Empty)))));
        }
    }

    public sealed class Site
    {
        internal Site(string name, string defaultPoolName)
        {
            Name = name;
            ApplicationDefaults = new ApplicationDefaults { ApplicationPoolName = defaultPoolName };
            Applications = new ApplicationCollection(this);
        }

        public string Name { get; }

        public ApplicationCollection Applications { get; }

        public ApplicationDefaults ApplicationDefaults { get; }
    }

    public sealed class ApplicationDefaults
    {
        public string ApplicationPoolName { get; set; }
    }

    public sealed class ApplicationCollection : IEnumerable<Application>
    {
        private readonly List<Application> applications = new List<Application>();

        private readonly Site site;

        internal ApplicationCollection(Site site)
        {
            this.site = site;
        }

        /// <summary>The application with that path, or null.</summary>
        public Application this[string path] =>
            applications.FirstOrDefault(a => string.Equals(a.Path, path, StringComparison.OrdinalIgnoreCase));

        /// <summary>Adds an application whose root virtual directory "/" points at <paramref name="physicalPath"/>.</summary>
        public Application Add(string path, string physicalPath)
        {
            if (string.IsNullOrEmpty(path) || path[0] != '/')
                throw new ArgumentException("Invalid application path '" + path + "'.", nameof(path));
            if (this[path] != null)
                throw Duplicate("application", path);

            var application = new Application(site, path, null);
            application.VirtualDirectories.Add("/", physicalPath);
            applications.Add(application);
            return application;
        }

        public void Remove(Application element)
        {
            applications.Remove(element);
        }

        public IEnumerator<Application> GetEnumerator() => applications.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal void Read(XElement element)
        {
            var application = new Application(site, (string)element.Attribute("path"), (string)element.Attribute("applicationPool"));
            foreach (var directory in element.Elements("virtualDirectory"))
                application.VirtualDirectories.Add((string)directory.Attribute("path"), (string)directory.Attribute("physicalPath"));
            applications.Add(application);
        }

        /// <summary>What IIS throws for a second entry with the same key (HRESULT 0x800700B7).</summary>
        internal static COMException Duplicate(string type, string path)
        {
            return new COMException($"Cannot add duplicate collection entry of type '{type}' with unique key attribute 'path' set to '{path}'",
                unchecked((int)0x800700B7));
        }
    }

    public sealed class Application
    {
        private readonly Site site;

        private string applicationPoolName;

        internal Application(Site site, string path, string applicationPoolName)
        {
            this.site = site;
            this.applicationPoolName = applicationPoolName;
            Path = path;
            VirtualDirectories = new VirtualDirectoryCollection();
        }

        public string Path { get; }

        /// <summary>The pool set on the application, otherwise the site's default one.</summary>
        public string ApplicationPoolName
        {
            get => string.IsNullOrEmpty(applicationPoolName) ? site.ApplicationDefaults.ApplicationPoolName : applicationPoolName;
            set => applicationPoolName = value;
        }

        public VirtualDirectoryCollection VirtualDirectories { get; }

        internal XElement Write()
        {
            return new XElement("application",
                new XAttribute("path", Path),
                string.IsNullOrEmpty(applicationPoolName) ? null : new XAttribute("applicationPool", applicationPoolName),
                VirtualDirectories.Select(d => new XElement("virtualDirectory",
                    new XAttribute("path", d.Path),
                    new XAttribute("physicalPath", d.PhysicalPath ?? string.Empty))));
        }
    }

    public sealed class VirtualDirectoryCollection : IEnumerable<VirtualDirectory>
    {
        private readonly List<VirtualDirectory> directories = new List<VirtualDirectory>();

        public VirtualDirectory Add(string path, string physicalPath)
        {
            if (string.IsNullOrEmpty(path) || path[0] != '/')
                throw new ArgumentException("Invalid virtual directory path '" + path + "'.", nameof(path));
            if (directories.Any(d => string.Equals(d.Path, path, StringComparison.OrdinalIgnoreCase)))
                throw ApplicationCollection.Duplicate("virtualDirectory", path);

            var directory = new VirtualDirectory(path, physicalPath);
            directories.Add(directory);
            return directory;
        }

        public void Remove(VirtualDirectory element)
        {
            directories.Remove(element);
        }

        public IEnumerator<VirtualDirectory> GetEnumerator() => directories.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class VirtualDirectory
    {
        internal VirtualDirectory(string path, string physicalPath)
        {
            Path = path;
            PhysicalPath = physicalPath;
        }

        public string Path { get; }

        /// <summary>
        /// Read-only here, while IIS lets PhysicalPath be set.
        /// </summary>
        public string PhysicalPath { get; }
    }
}
