/*
 * Reads identity details of the running program through reflection on every access. The name,
 * location, folder and version properties use the entry assembly and fall back to the executing
 * assembly when there is none. The build date looks only at the executing assembly's file.
 */
using System;
using System.Reflection;
using System.IO;

namespace MCD200Report.Common
{
    public static class AppEnviroment
    {
        public static string ApplicationName
        {
            get 
            {
                Assembly thisAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                return thisAssembly.GetName().Name;
            }
        }

        public static string ApplicationFullName
        {
            get
            {
                Assembly thisAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                return thisAssembly.Location;
            }
        }

        public static string ApplicationFolder
        {
            get
            {
                Assembly thisAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                return Path.GetDirectoryName(thisAssembly.Location);
            }
        }

        public static string ApplicationVersion
        {
            get
            {
                Assembly thisAssembly = Assembly.GetEntryAssembly() ??Assembly.GetExecutingAssembly();
                return thisAssembly.GetName().Version.ToString();
            }
        }

        /// <summary>
        /// The value is the last write time of the assembly file on disk, shown as a short date in
        /// the current culture. The CodeBase URI path is unescaped first so that it works as a file
        /// path, and any failure yields an empty string.
        /// </summary>
        public static string ApplicationBuildDate
        {
            get
            {
                try
                {
                    UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                    string path = Uri.UnescapeDataString(uri.Path);
                    FileInfo info = new FileInfo(path);
                    return info.LastWriteTime.ToShortDateString();
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

    }
}
