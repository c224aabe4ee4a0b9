/*
 * Lists IIS sites and adds or removes a path under a site, using Microsoft.Web.Administration's
 * ServerManager. A path can be added either as its own application or as a virtual directory. Each
 * method opens its own ServerManager, disposes it on return, and commits only after a change has
 * been made. The create and delete methods return false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Web.Administration;

namespace IIS
{
    [Guid("212F9620-5E9B-4238-B7E9-DD1B888680CC")]
    [ComVisible(false)]
    [ComImport()]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IIIS7Util
    {
        bool CreateVirtualDirectory(string site, string name, string path, string defaultDoc, bool allowExecute); // defaultDoc is not used at the moment
        bool DeleteVirtualDirectory(string site, string name);
        void GetWebSiteInfo(out string[] ids, out string[] comments);
    }

    [ComVisible(false)]
    public class IISUtil : IIIS7Util
    {
        /// <summary>
        /// Each site's ID and name land at the same index of their arrays.
        /// </summary>
        public void GetWebSiteInfo(out string[] ids, out string[] names)
        {
            using ServerManager sm = new ServerManager();
            List<string> oIDs = new List<string>();
            List<string> oNames = new List<string>();

            foreach (Site oSite in sm.Sites)
            {
                try
                {
                    // this will fail if the user does not have rights to the site.. 
                    // for now we will then just skip it..
                    ObjectState state = oSite.State;
                    // Both entries are added only after the State probe succeeds, so a skipped
                    // site leaves both lists unchanged and they stay aligned.
                    oIDs.Add(oSite.Id.ToString());
                    oNames.Add(oSite.Name);
                }
                catch { ;}
            }
            ids = oIDs.ToArray();
            names = oNames.ToArray();
        }


        public bool CreateVirtualDirectory(string site, string name, string path, string defaultDoc, bool allowExecute)
        {
            using ServerManager sm = new ServerManager();
            // A name of "web/docs" becomes "/web/docs".
            string vdir = "/" + name;

            try
            {
                ApplicationCollection apps = sm.Sites[site].Applications;

                // When allowExecute is true the path becomes a separate application; otherwise it
                // becomes a virtual directory.
                if (allowExecute)
                {
                    if (apps[vdir] == null)
                        apps.Add(vdir, path);
                    else
                        return false;
                }
                else
                {
                    VirtualDirectoryCollection oDir = apps["/"].VirtualDirectories;
                    if (VirtualDirectoryExists(oDir, vdir))
                        return false;

                    // For "/web/docs" Index is 4: if application "/web" exists, "/docs" is added
                    // under it, otherwise "/web/docs" goes under the root. For "/docs" Index is 0,
                    // so it goes under the root.
                    int Index = vdir.LastIndexOf('/');
                    if (Index > 0)
                    {
                        Application oApp = apps[vdir.Substring(0, Index)];
                        if (oApp != null)
                            oApp.VirtualDirectories.Add(vdir.Substring(Index), path);
                        else
                            oDir.Add(vdir, path);
                    }
                    else
                        oDir.Add(vdir, path);
                }
                // Reached only after an add, so an early false return leaves the configuration
                // uncommitted.
                sm.CommitChanges();
            }
            catch
            {
                // Any exception, such as an unknown site name, is reported as false.
                return false;
            }
            return true;
        }

        public bool DeleteVirtualDirectory(string site, string name)
        {
            using ServerManager sm = new ServerManager();
            string vdir = "/" + name;

            try
            {
                // An application at the path takes precedence; the root application's virtual
                // directory is removed only when no such application exists.
                Application oApp = sm.Sites[site].Applications[vdir];
                if (oApp == null)
                {
                    VirtualDirectoryCollection oDir = sm.Sites[site].Applications["/"].VirtualDirectories;

                    if (VirtualDirectoryExists(oDir, vdir))
                        oDir.Remove(oDir[vdir]);
                    else
                        return false;
                }
                else
                    sm.Sites[site].Applications.Remove(oApp);

                sm.CommitChanges();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Relies on the collection indexer returning null for an absent path.
        /// </summary>
        protected bool VirtualDirectoryExists(VirtualDirectoryCollection dirs, string path)
        {
            return (dirs[path] != null);
        }
    }
}
