/*
 * Runs IISUtil through the IIIS7Util interface against a fresh copy of a sample
 * applicationHost.config, which the stub ServerManager finds through APPHOST_CONFIG. Each test
 * checks return values, and the create and delete tests also reload the saved file to see which
 * application each virtual directory landed in.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace IIS.Tests
{
    public class IISUtilTests
    {
        private const string Site = "Default Web Site";
        private readonly string config = Path.Combine(AppContext.BaseDirectory, "test.config");
        private readonly IIIS7Util iis = new IISUtil();

        public IISUtilTests()
        {
            // xunit makes an instance a test: each starts on a fresh copy of the sample.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "applicationHost.config"), config, true);
            // Any ServerManager built after this point loads and saves this test's copy, not a
            // shared file.
            Environment.SetEnvironmentVariable("APPHOST_CONFIG", config);
        }

        // The Default Web Site's saved virtual directories, each as "application vdir".
        private string[] Saved() => XDocument.Load(config).Descendants("site").First().Elements("application")
            .SelectMany(a => a.Elements("virtualDirectory").Select(v => a.Attribute("path").Value + " " + v.Attribute("path").Value)).ToArray();

        [Fact]
        public void GetWebSiteInfoListsWebSitesIndexAligned()
        {
            iis.GetWebSiteInfo(out string[] ids, out string[] names);
            Assert.Equal(new[] { "1", "2" }, ids);
            Assert.Equal(new[] { Site, "Shop" }, names);
        }

        [Fact]
        public void CreateVirtualDirectory()
        {
            Assert.True(iis.CreateVirtualDirectory(Site, "docs", "/srv/docs", null, false));
            Assert.False(iis.CreateVirtualDirectory(Site, "docs", "/srv/x", null, false));
            Assert.False(iis.CreateVirtualDirectory("No Such Site", "docs", "/srv/x", null, false));
            // Passing true makes a an application of its own, saved as "/a /" with its own root
            // virtual directory.
            Assert.True(iis.CreateVirtualDirectory(Site, "a", "/srv/a", null, true));
            Assert.False(iis.CreateVirtualDirectory(Site, "a", "/srv/x", null, true));
            // A path under an existing application goes inside it, so a/b is saved as /b of
            // application /a, while c/d, with no application c, stays in the root application as
            // /c/d.
            Assert.True(iis.CreateVirtualDirectory(Site, "a/b", "/srv/b", null, false));
            Assert.True(iis.CreateVirtualDirectory(Site, "c/d", "/srv/d", null, false));
            Assert.Equal(new[] { "/ /", "/ /docs", "/ /c/d", "/a /", "/a /b" }, Saved());
        }

        [Fact]
        public void DeleteVirtualDirectory()
        {
            iis.CreateVirtualDirectory(Site, "a", "/srv/a", null, true);
            iis.CreateVirtualDirectory(Site, "a/b", "/srv/b", null, false);
            iis.CreateVirtualDirectory(Site, "a", "/srv/va", null, false);
            // With application /a and the root application's virtual directory /a both present,
            // the first delete removes the application along with its /b, the second removes the
            // virtual directory, and the third finds nothing.
            Assert.True(iis.DeleteVirtualDirectory(Site, "a"));
            Assert.Equal(new[] { "/ /", "/ /a" }, Saved());
            Assert.True(iis.DeleteVirtualDirectory(Site, "a"));
            Assert.Equal(new[] { "/ /" }, Saved());
            Assert.False(iis.DeleteVirtualDirectory(Site, "a"));
        }
    }
}
