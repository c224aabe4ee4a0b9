// Stand-in for IIS's Microsoft.Web.Administration assembly, which needs IIS on Windows. It reads and
// writes the sites of an applicationHost.config file: the one that the environment variable
// APPHOST_CONFIG names, else applicationHost.config in the current folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public enum ObjectState
    {
        /// <summary>
        /// Only Started exists in this stub, while the real enum also has Starting, Stopping,
        /// Stopped and Unknown.
        /// </summary>
        Started
    }

    public class ServerManager : IDisposable
    {
        private readonly string file;
        private readonly XDocument config;

        public ServerManager()
        {
            file = Environment.GetEnvironmentVariable("APPHOST_CONFIG") ?? "applicationHost.config";
            config = XDocument.Load(file);
            Sites = new ConfigurationElementCollectionBase<Site>(
                config.Root.Element("system.applicationHost").Element("sites"), "site", "name");
        }

        public ConfigurationElementCollectionBase<Site> Sites { get; }

        public void CommitChanges() => config.Save(file);

        /// <summary>
        /// Does nothing in this stub, while the real ServerManager releases the configuration
        /// resources it holds.
        /// </summary>
        public void Dispose() { }
    }

    public class ConfigurationElement
    {
        internal XElement Element { get; set; }
    }

    public class ConfigurationElementCollectionBase<T> : IEnumerable<T> where T : ConfigurationElement, new()
    {
        private readonly XElement parent;
        private readonly string tag;
        private readonly string key;

        internal ConfigurationElementCollectionBase(XElement parent, string tag, string key)
        {
            this.parent = parent;
            this.tag = tag;
            this.key = key;
        }

        public T this[string name] => this.FirstOrDefault(item => (string)item.Element.Attribute(key) == name);

        public IEnumerator<T> GetEnumerator() => parent.Elements(tag).Select(e => new T { Element = e }).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Remove(T item) => item.Element.Remove();

        protected T Add(XElement element)
        {
            // IIS refuses a second entry with the same key.
            if (this[(string)element.Attribute(key)] != null)
                throw new InvalidOperationException("Cannot add duplicate collection entry");
            parent.Add(element);
            return new T { Element = element };
        }
    }

    public class Site : ConfigurationElement
    {
        public long Id => (long)Element.Attribute("id");

        public string Name => (string)Element.Attribute("name");

        public ApplicationCollection Applications => new ApplicationCollection(Element);

        public ObjectState State
        {
            // Any site with an http or https binding reads as Started in this stub whether or not
            // it runs, unlike IIS, which reports the site's actual state.
            get
            {
                // IIS serves run state only for web sites; any other site, such as an FTP one, throws.
                if (Element.Elements("bindings").Elements("binding").Any(b => (string)b.Attribute("protocol") is "http" or "https"))
                    return ObjectState.Started;
                throw new COMException("State is not available for site " + Name);
            }
        }
    }

    public class ApplicationCollection : ConfigurationElementCollectionBase<Application>
    {
        internal ApplicationCollection(XElement site) : base(site, "application", "path")
        {
        }

        public Application Add(string path, string physicalPath)
        {
            Application app = Add(new XElement("application", new XAttribute("path", path)));
            app.VirtualDirectories.Add("/", physicalPath);
            return app;
        }
    }

    public class Application : ConfigurationElement
    {
        public VirtualDirectoryCollection VirtualDirectories => new VirtualDirectoryCollection(Element);
    }

    public class VirtualDirectoryCollection : ConfigurationElementCollectionBase<VirtualDirectory>
    {
        internal VirtualDirectoryCollection(XElement application) : base(application, "virtualDirectory", "path")
        {
        }

        public VirtualDirectory Add(string path, string physicalPath) =>
            Add(new XElement("virtualDirectory", new XAttribute("path", path), new XAttribute("physicalPath", physicalPath)));
    }

    public class VirtualDirectory : ConfigurationElement
    {
    }
}
