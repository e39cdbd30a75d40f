using System;
using System.IO;

namespace OBNEVIK.Utils
{
    /// <summary>
    /// Locations of the Documenter's files.
    /// </summary>
    public static class FIMDir
    {
        /// <summary>
        /// Data of the xml-stylesheet instruction with the absolute location of
        /// Documentation/ShowConfig.xsl under the working directory, so an archived copy finds
        /// the stylesheet wherever it is opened.
        /// </summary>
        public static string XSLT_HARDLINK
        {
            get { return "type='text/xsl' href='" + new Uri(Path.GetFullPath(Path.Combine("Documentation", "ShowConfig.xsl"))).AbsoluteUri + "'"; }
        }
    }
}
