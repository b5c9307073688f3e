/*
 * Wraps one shared HTTP server that serves the Terrain3D folder on port 80 and tracks whether the
 * server is running. The first read of Current creates the instance and deletes leftover .gpx
 * files from that folder before returning it. Open and Close only start or stop the server when
 * the IsOpen flag shows that a change is needed, so repeated calls do nothing.
 */
using System;
using System.Diagnostics;
using System.IO;
using DorsaTia.Helpers;

namespace DorsaTia.Servers
{
    public class HttpServer
    {
        public bool IsOpen { get; private set; }
        public static HttpServer current = null;

        public static HttpServer Current
        {
            get
            {
                if(current == null)
                {
                    current = new HttpServer();
                    current.CleanUp();
                }

                return current;
            }
        }
        
        public global::DorsaTia.HttpServer.Server Server { get; private set; }

        private HttpServer()
        {
            // The folder path is resolved once here, when the singleton is built.
            this.Server = new global::DorsaTia.HttpServer.Server(80, "/", PathHelper.GetTerrain3DFolder(), "loopback");
        }

        public void Open()
        {
            if (!this.IsOpen)
            {
                Server.Start();
                this.IsOpen = true;
            }
        }

        public void Close()
        {
            if (this.IsOpen)
            {
                Server.Stop();
                this.IsOpen = false;
            }
        }

        public void CleanUp()
        {
            try
            {
                string terrain3DFolder = PathHelper.GetTerrain3DFolder();
                if (Directory.Exists(terrain3DFolder))
                {
                    // Only files directly inside the folder are checked, and the extension test
                    // ignores case, so .GPX files are removed too.
                    foreach (var file in Directory.EnumerateFiles(terrain3DFolder))
                    {
                        if(Path.GetExtension(file).Equals(".gpx", StringComparison.InvariantCultureIgnoreCase))
                            File.Delete(file);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, even partway through the loop, is only traced, so some .gpx files
                // may remain while Current still returns the instance.
                Trace.WriteLine(string.Format("HttpServer.Cleanup failed: {0}", ex), "Error");
            }
        }
    }
}
