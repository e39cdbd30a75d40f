/*
 * Provides a command-line entry point that works on fixed relative folders under the current
 * directory. The backup command empties ServerExport and runs svrexport.exe from the given bin
 * folder to refill it. The document command builds Documentation/Config.xml from that export,
 * archives a copy in a yearly zip, and appends the portal policy and schema XML when both
 * generated files exist. The migrate command copies the metaverse DSML schema out of the export.
 * Errors and warnings are reported as coloured console lines rather than as exceptions or exit
 * codes.
 */
using OBNEVIK.Documenter.Portal;
using OBNEVIK.Utils;
using Ionic.Zip;
using System;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Xml.Linq;

namespace OBNEVIK.Documenter
{
    public class Program
    {
        /// <summary>
        /// Runs one command in the working folder that holds ServerExport, Documentation and Portal.
        /// </summary>
        public static void Main(string[] args)
        {
            // With no arguments the command is empty and falls through to the usage message.
            string command = args.Length > 0 ? args[0] : "";
            if (command == "backup" && args.Length == 2)
            {
                backupServerConfiguration(args[1]);
            }
            else if (command == "document" && args.Length <= 2)
            {
                // An optional second argument is passed on to Documentation as the scheduler job
                // file; more arguments than that print usage instead.
                generateDocumentation(args.Length == 2 ? new Documentation("ServerExport", args[1]) : new Documentation("ServerExport"));
            }
            else if (command == "migrate" && args.Length == 2)
            {
                exportMigrationMV(args[1]);
            }
            else
            {
                WriteError("Usage: OBNEVIK.Documenter backup <FIM bin directory> | document [scheduler job file] | migrate <migration directory>");
            }
        }

        public static void WriteError(string message)
        {
            Console.ForegroundColor = ConsoleColor.Red;
            Console.BackgroundColor = ConsoleColor.Black;
            Console.WriteLine(message);
            Console.ResetColor();
        }

        public static void WriteWarning(string message)
        {
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.BackgroundColor = ConsoleColor.Black;
            Console.WriteLine(message);
            Console.ResetColor();
        }

        /// <summary>
        /// Generate documentation for the sync engine configuration.
        /// </summary>
        /// <param name="fimConfig">Configuration to document.</param>
        public static void generateDocumentation(Documentation fimConfig)
        {
            if (Directory.Exists("Documentation"))
            {
                // The timestamp names the archived entry to the second, and the year selects one
                // zip per calendar year.
                string timeStamp = DateTime.Now.ToString("yyyy-MM-dd_HH.mm.ss");
                string year = DateTime.Now.ToString("yyyy");

                // xml content
                XElement element = fimConfig.GetContent(timeStamp);

                string documentFile = Path.Combine("Documentation", "Config.xml");
                
                // save with xsl hardlink
                XProcessingInstruction instruction = new XProcessingInstruction("xml-stylesheet", FIMDir.XSLT_HARDLINK);
                XDocument savedDoc = new XDocument(instruction, element);
                // This first save carries the XSLT hardlink stylesheet and is the copy that goes
                // into the archive, so it must happen before updateConfigHistory.
                savedDoc.Save(documentFile);

                string configFile = "Config_" + timeStamp + ".xml";
                string zipFile = Path.Combine("Documentation", "Config_" + year + ".zip");

                updateConfigHistory(configFile, zipFile, documentFile);

                // remove xsl hardlink for portal
                instruction = new XProcessingInstruction("xml-stylesheet", "type='text/xsl' href='ShowConfig.xsl'");
                // The same element is rewrapped with a relative ShowConfig.xsl reference for the
                // portal, and the final save overwrites Config.xml.
                savedDoc = new XDocument(instruction, element);

                // Portal sections are appended only when both generated files exist; otherwise
                // Config.xml holds only the configuration.
                if (File.Exists("Portal/generatedPolicies.xml") && File.Exists("Portal/generatedSchema.xml"))
                {
                    XDocument policies = XDocument.Load("Portal/generatedPolicies.xml");
                    XDocument schema = XDocument.Load("Portal/generatedSchema.xml");
                    savedDoc.Root.Add(policies.Root, schema.Root);
                }

                savedDoc.Save(documentFile);
            }
            else
            {
                WriteError(String.Format("Directory '{0}' does not exist.", "Documentation"));
            }
        }

        /// <summary>
        /// Execute svrexport in the bin directory.
        /// </summary>
        public static void backupServerConfiguration(string fimBinDir)
        {
            if (Directory.Exists("ServerExport"))
            {
                Console.WriteLine("Start backing up server configuration.");

                DirectoryInfo di = new DirectoryInfo("ServerExport");
                // Only top-level files are removed and subdirectories are left. Attributes are
                // reset first so that read-only files can still be deleted.
                foreach (FileInfo file in di.GetFiles())
                {
                    file.Attributes = FileAttributes.Normal;
                    file.Delete();
                }

                // The call blocks until svrexport exits, and the folder name is passed as its only
                // argument.
                executeProcess(Path.Combine(fimBinDir, "svrexport.exe"), "ServerExport");
            }
            else
            {
                WriteError(String.Format("Directory '{0}' does not exist.", "ServerExport"));
            }
        }

        /// <summary>
        /// Update config history
        /// </summary>
        /// <param name="fileName">Name of the entry in the archive.</param>
        /// <param name="zipFile">Archive to update.</param>
        /// <param name="configFile">File to add to the archive.</param>
        private static void updateConfigHistory(string fileName, string zipFile, string configFile)
        {
            using (ZipFile zip = new ZipFile(zipFile))
            {
                // Entries are grouped by the current culture's full month name inside the year
                // archive, so Config_<year>.zip holds <month>/Config_<timestamp>.xml.
                string month = DateTime.Now.ToString("MMMM");
                zip.AddFile(configFile).FileName = Path.Combine(month, fileName);
                // Save writes the archive, creating it the first time and updating the existing
                // year's file afterwards.
                zip.Save();
            }
        }

        /// <summary>
        /// Execute process.
        /// </summary>
        private static void executeProcess(string executable, string arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.CreateNoWindow = true;
            // Shell execution must be off for CreateNoWindow to take effect.
            startInfo.UseShellExecute = false;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;

            startInfo.FileName = executable;
            startInfo.Arguments = arguments;

            using (Process exeProcess = Process.Start(startInfo))
            {
                exeProcess.WaitForExit();
            }
        }

        /// <summary>
        /// Export metaverse configuration to XML migration file.
        /// </summary>
        public static void exportMigrationMV(string migrationDirectory)
        {
            string file = Path.Combine("ServerExport", "MV.XML");
            // If the export has no MV.XML, the method returns without any message.
            if (File.Exists(file))
            {
                XElement element = XDocument.Load(file).Root.Element("mv-data");
                XNamespace xmlns = "http://www.dsml.org/DSML";

                // The dsml element lives in the DSML namespace, so a lookup by the plain name
                // would not find it.
                XElement dsmlElement = element.Element("schema").Element(xmlns + "dsml");
                string metaverseFile = Path.Combine(migrationDirectory, "Metaverse.xml");
                if (File.Exists(metaverseFile))
                {
                    Program.WriteWarning("Replace existing file.");
                }
                // Saving an element writes it as the root of a new document, replacing any
                // existing Metaverse.xml after the warning.
                dsmlElement.Save(metaverseFile);
            }
        }
    }
}
