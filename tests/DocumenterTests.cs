/*
 * Tests the Documenter's command line and its Documentation class. Each test runs in a fresh
 * temporary working directory that holds ServerExport, Documentation and Portal folders.
 * Program.Main is driven through run, which captures console output, with the commands backup,
 * document and migrate. Other tests build Documentation directly on exports written by hand or
 * copied from the stubs folder, then check the XElement that GetContent returns. The working
 * directory and Console.Out are process-wide, so parallel runs are turned off at assembly level.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using OBNEVIK.Documenter;
using Xunit;

// The Documenter works on folders relative to the working directory, which the tests set.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OBNEVIK.Tests
{
    public class DocumenterTests : IDisposable
    {
        /// <summary>
        /// Resolved from the test binaries' folder rather than the working directory, because every
        /// test changes the working directory; the stubs' "server" folder is the source for backup.
        /// </summary>
        private static readonly string stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "stubs"));
        /// <summary>
        /// A single AD private configuration is shared by the AD, ADAM and AD GAL rows. The
        /// expected output shows AD and AD GAL placing the login domain in Server and the forest
        /// name in Domain, while ADAM does the reverse and adds Port.
        /// </summary>
        private const string ADMA = "<adma-configuration><forest-name>corp.example</forest-name><forest-login-user>svc</forest-login-user>"
            + "<forest-login-domain>CORP</forest-login-domain><forest-port>389</forest-port></adma-configuration>";
        /// <summary>
        /// Captured when the field is initialized, before the constructor changes the directory, so
        /// Dispose can put it back.
        /// </summary>
        private readonly string previous = Directory.GetCurrentDirectory();
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own empty folder.
        /// </summary>
        private readonly string work = Directory.CreateTempSubdirectory().FullName;

        public DocumenterTests()
        {
            // Created under the absolute path first; after the change of directory, the code under
            // test finds them by relative name.
            foreach (string folder in new[] { "ServerExport", "Documentation", "Portal" })
            {
                Directory.CreateDirectory(Path.Combine(work, folder));
            }
            Directory.SetCurrentDirectory(work);
        }

        public void Dispose()
        {
            // The old directory is restored before the delete, so the folder being removed is no
            // longer the current directory.
            Directory.SetCurrentDirectory(previous);
            Directory.Delete(work, true);
        }

        /// <summary>
        /// Swaps Console.Out for a StringWriter and returns everything Main printed. The finally
        /// block restores the real writer even when Main throws, and the exception still reaches
        /// the test.
        /// </summary>
        private static string run(params string[] args)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Program.Main(args);
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        private static XElement documentStubServer()
        {
            // Fills ServerExport from the stubs, then documents it. The "now" argument is passed
            // through unchanged.
            run("backup", stubs);
            return new Documentation("ServerExport").GetContent("now");
        }

        private static XElement agent(XElement content, string name)
        {
            // Single also acts as an assertion: it throws unless exactly one agent carries that
            // name.
            return content.Elements("ManagementAgent").Single(ma => (string)ma.Attribute("Name") == name);
        }

        /// <summary>
        /// An agent's export with only the elements that every agent has, one selected partition and
        /// the given category and private configuration.
        /// </summary>
        private static void writeAgent(string category, string configuration, string customData = "")
        {
            // The file name is fixed, so each call replaces the previous agent. The ma-data
            // skeleton holds only the elements every agent has, and the one partition is marked
            // selected.
            File.WriteAllText(Path.Combine("ServerExport", "MA-1.XML"), "<export-ma><ma-data><id>1</id><name>Agent</name><category>" + category
                + "</category><description /><join /><projection /><export-attribute-flow /><provisioning-cleanup type='declared'><action>none</action></provisioning-cleanup>"
                + "<private-configuration>" + configuration + "</private-configuration><ma-run-data /><ma-partition-data><partition><name>p</name>"
                + "<selected>1</selected><custom-data>" + customData + "</custom-data><filter><containers><exclusions /><inclusions /></containers></filter>"
                + "</partition></ma-partition-data></ma-data></export-ma>");
        }

        /// <summary>
        /// A portal export holding one object with a single-valued and a multi-valued attribute.
        /// </summary>
        private static void writePortalExport(string file, string objectType)
        {
            // DisplayName is single-valued through Value, and ActionType is multi-valued through
            // Values, so both attribute shapes are covered.
            File.WriteAllText(Path.Combine("Portal", file), "<Results><ExportObject><ResourceManagementObject><ObjectType>" + objectType
                + "</ObjectType><ObjectIdentifier>urn:uuid:1</ObjectIdentifier><ResourceManagementAttributes>"
                + "<ResourceManagementAttribute><AttributeName>DisplayName</AttributeName><Value>Admins</Value></ResourceManagementAttribute>"
                + "<ResourceManagementAttribute><AttributeName>ActionType</AttributeName><Values><string>Create</string><string>Modify</string></Values>"
                + "</ResourceManagementAttribute></ResourceManagementAttributes></ResourceManagementObject></ExportObject></Results>");
        }

        [Fact]
        public void BackupReplacesTheOldExportWithTheExportersOutput()
        {
            // This stale file is not in the stubs, so the exact match below holds only if backup
            // removed it.
            File.WriteAllText(Path.Combine("ServerExport", "old.XML"), "");

            run("backup", stubs);

            // Both lists are sorted because Directory.GetFiles gives no order.
            Assert.Equal(Directory.GetFiles(Path.Combine(stubs, "server")).Select(Path.GetFileName).OrderBy(f => f),
                Directory.GetFiles("ServerExport").Select(Path.GetFileName).OrderBy(f => f));
        }

        [Fact]
        public void DocumentWritesTheConfigurationAndArchivesIt()
        {
            run("backup", stubs);
            writePortalExport("policy.xml", "ManagementPolicyRule");
            writePortalExport("schema.xml", "AttributeTypeDescription");
            // The job file is written into the working directory and passed as the document
            // command's argument.
            string jobFile = JobConfigTests.WriteJobFile(work, "<schedule>" + JobConfigTests.TriggerXml("Nightly", "Full Import", "0 30 2 * * ?") + "</schedule>");

            run("document", jobFile);

            XDocument document = XDocument.Load(Path.Combine("Documentation", "Config.xml"));
            // The working copy points at the stylesheet by a relative href beside it.
            Assert.Equal("type='text/xsl' href='ShowConfig.xsl'", document.Nodes().OfType<XProcessingInstruction>().Single().Data);
            // Expected root order: the metaverse, then the triggers, then one element per stub
            // agent (three here), then the portal policy and schema sections.
            Assert.Equal(new[] { "Metaverse", "RunConfig", "ManagementAgent", "ManagementAgent", "ManagementAgent", "PolicyConfig", "SchemaConfig" },
                document.Root.Elements().Select(e => e.Name.LocalName));
            Assert.Equal("Nightly", (string)document.Root.Element("RunConfig").Element("Trigger").Attribute("Name"));

            // The archive is named by the current year and keeps each copy under a folder named by
            // the month.
            using (ZipArchive zip = ZipFile.OpenRead(Path.Combine("Documentation", "Config_" + DateTime.Now.ToString("yyyy") + ".zip")))
            {
                ZipArchiveEntry entry = Assert.Single(zip.Entries);
                // The entry name is the month, then Config_ followed by digits and dashes, an
                // underscore, and digits and dots.
                Assert.Matches("^" + DateTime.Now.ToString("MMMM") + "/Config_[0-9-]+_[0-9.]+\\.xml$", entry.FullName);
                XDocument archived = XDocument.Load(entry.Open());
                // The archived copy instead uses FIMDir.XSLT_HARDLINK's absolute file URI, so it
                // still finds the stylesheet when opened from elsewhere.
                Assert.Equal("type='text/xsl' href='" + new Uri(Path.Combine(work, "Documentation", "ShowConfig.xsl")).AbsoluteUri + "'",
                    archived.Nodes().OfType<XProcessingInstruction>().Single().Data);
                // The archived copy leaves out the policy section.
                Assert.Null(archived.Root.Element("PolicyConfig"));
            }
        }

        [Fact]
        public void MigrateExportsTheMetaverseSchemaAndWarnsOnReplace()
        {
            run("backup", stubs);
            Directory.CreateDirectory("Migration");

            // A first migration into an empty folder prints nothing and writes Metaverse.xml as
            // DSML.
            Assert.Equal("", run("migrate", "Migration"));
            Assert.Equal(XName.Get("dsml", "http://www.dsml.org/DSML"), XDocument.Load(Path.Combine("Migration", "Metaverse.xml")).Root.Name);
            // Running again over the existing file prints a replace warning.
            Assert.Contains("Replace existing file.", run("migrate", "Migration"));
        }

        [Fact]
        public void UnknownCommandPrintsTheUsage()
        {
            // Both no arguments and an unknown command fall back to the usage text.
            Assert.StartsWith("Usage:", run());
            Assert.StartsWith("Usage:", run("restore", "x"));
        }

        [Fact]
        public void ErrorPaths()
        {
            Directory.Delete("Documentation");
            // The command reports the missing folder and does not create it.
            Assert.Contains("Directory 'Documentation' does not exist.", run("document"));
            Assert.False(Directory.Exists("Documentation"));

            Directory.Delete("ServerExport");
            Assert.Contains("Directory 'ServerExport' does not exist.", run("backup", stubs));
            Assert.False(Directory.Exists("ServerExport"));

            Directory.CreateDirectory("ServerExport");
            // A job file that does not exist yields an empty RunConfig rather than an error.
            Assert.Empty(new Documentation("ServerExport", "missing.xml").GetContent("now").Element("RunConfig").Elements());

            // An unrecognized category fails in the Documentation constructor, before GetContent
            // is ever called.
            writeAgent("Oracle", "");
            Assert.Equal("Type 'Oracle' in configuration file does not match a known type.",
                Assert.Throws<Exception>(() => new Documentation("ServerExport")).Message);
        }

        /// <summary>
        /// Each row gives an agent category, the private configuration written for it, and the
        /// child elements expected under Configuration. The Delimited row expects delimiter 44 to
        /// print as a comma. The AD row expects a placeholder text when there is no Exchange
        /// version. Extensible2 expects an empty Configuration.
        /// </summary>
        [Theory]
        [InlineData("AD", ADMA, "<Server>CORP</Server><User>svc</User><Domain>corp.example</Domain><Exchange-Version>Exchange version not found.</Exchange-Version><PreferredDomainControllers />")]
        [InlineData("ADAM", ADMA, "<Server>corp.example</Server><User>svc</User><Domain>CORP</Domain><Port>389</Port>")]
        [InlineData("AD GAL", ADMA, "<Server>CORP</Server><User>svc</User><Domain>corp.example</Domain>")]
        [InlineData("Delimited", "<MAConfig><ui-data><xmlwizard><properties><sample_file>hr.csv</sample_file></properties></xmlwizard></ui-data><importing><anchor>id</anchor></importing>"
            + "<delimited_format><delimiter>44</delimiter><text_qualifier>0</text_qualifier></delimited_format></MAConfig>", "<Template>hr.csv</Template><Anchor>id</Anchor><Delimiter>,</Delimiter>")]
        [InlineData("Extensible2", "", "")]
        [InlineData("FIM", "<fimma-configuration><connection-info><user>svc</user><server>SQL</server><authentication>integrated</authentication><databasename>FIMService</databasename>"
            + "<domain>CORP</domain><serviceHost>portal</serviceHost></connection-info></fimma-configuration>",
            "<Server>SQL</Server><User>svc</User><Domain>CORP</Domain><Authentication>integrated</Authentication><Database>FIMService</Database><ServiceHost>portal</ServiceHost>")]
        [InlineData("MSSQL", "<oledbma-configuration><connection-info><user>svc</user><server>SQL</server><authentication>integrated</authentication><provider>SQLOLEDB</provider>"
            + "<databasename>HR</databasename><tablename>People</tablename><domain>CORP</domain></connection-info></oledbma-configuration>",
            "<Server>SQL</Server><User>svc</User><Domain>CORP</Domain><Authentication>integrated</Authentication><Database>HR</Database><Table>People</Table><Provider>SQLOLEDB</Provider>")]
        [InlineData("Notes", "<userid>svc</userid><server>notes01</server>", "<Server>notes01</Server><User>svc</User>")]
        [InlineData("eDirectory", "<default-login-user>svc</default-login-user><default-server>edir01</default-server>", "<Server>edir01</Server><User>svc</User>")]
        [InlineData("iPlanet", "<ipma-configuration><default-login-user>svc</default-login-user><default-server>ldap01</default-server><default-port>389</default-port></ipma-configuration>",
            "<Server>ldap01</Server><User>svc</User><Port>389</Port>")]
        public void EachAgentCategoryDocumentsItsConfiguration(string category, string configuration, string expected)
        {
            // The custom data is given an empty AD partition element for every category.
            writeAgent(category, configuration, "<adma-partition-data />");

            XElement content = new Documentation("ServerExport").GetContent("now");

            // An element with no content prints as "<Configuration />", so it is rewritten as an
            // open and close pair to compare with the empty expected string of the Extensible2
            // row.
            Assert.Equal("<Configuration>" + expected + "</Configuration>",
                agent(content, "Agent").Element("Configuration").ToString(SaveOptions.DisableFormatting).Replace("<Configuration />", "<Configuration></Configuration>"));
        }

        [Fact]
        public void AgentRulesFiltersAndContainers()
        {
            // The stubs hold three agents, "Corp AD", "HR File" and "Portal", each checked below.
            XElement content = documentStubServer();

            XElement ad = agent(content, "Corp AD");
            Assert.Equal("user", (string)ad.Element("Join").Element("JoinProfile").Attribute("JoinObject"));
            Assert.Equal("Direct", (string)ad.Descendants("RuleName").Single());
            Assert.Equal("True", (string)ad.Element("ExportFlows").Descendants("AttributeFlow").Single().Attribute("AllowNulls"));
            Assert.Equal("person", (string)ad.Element("Projection").Element("ProjectionRule").Attribute("MetaverseObjectType"));
            Assert.Equal("Declared", (string)ad.Descendants("FilterSet").Single().Element("Type"));
            Assert.Equal("employeeID", (string)ad.Descendants("Condition").Single().Attribute("Attribute"));
            Assert.Equal("make-normal-disconnector", (string)ad.Element("Deprovision"));
            Assert.Equal("DC=corp,DC=example", (string)ad.Element("Containers").Element("Included").Element("Container"));
            // The deselected partition leaves the excluded containers.
            Assert.Equal("OU=Disabled,DC=corp,DC=example", (string)ad.Element("Containers").Element("Excluded").Elements().Single());

            XElement hr = agent(content, "HR File");
            // Rules implemented in the HR rules extension are rendered as links into the help
            // pages. Methods that implement an interface have the interface's full name in the
            // page name, with underscores in place of dots.
            string link = "<a href='Help/html/M_OBNEVIK_Extensions_HR_Rules_";
            Assert.Equal("Rule - " + link + "DisplayNameFromName.htm' target='_blank'>DisplayNameFromName</a>",
                (string)hr.Element("ImportFlows").Descendants("AttributeFlow").First().Attribute("RuleName"));
            Assert.StartsWith(link + "ResolveEmployee.htm'", (string)hr.Descendants("Resolution").Single());
            Assert.StartsWith(link + "Microsoft_MetadirectoryServices_IMASynchronization_ShouldProjectToMV.htm'",
                (string)hr.Descendants("ProjectionRule").Single().Attribute("MetaverseObjectType"));
            Assert.StartsWith(link + "Microsoft_MetadirectoryServices_IMASynchronization_FilterForDisconnection.htm'", (string)hr.Descendants("FilterSet").Single().Element("Type"));
            Assert.StartsWith(link + "Microsoft_MetadirectoryServices_IMASynchronization_Deprovision.htm'", (string)hr.Element("Deprovision"));

            // An agent with no selected partition has no containers.
            writeAgent("Extensible2", "");
            string file = Path.Combine("ServerExport", "MA-1.XML");
            // The partition is deselected by editing the written file in place.
            File.WriteAllText(file, File.ReadAllText(file).Replace("<selected>1", "<selected>0"));
            Assert.Empty(agent(new Documentation("ServerExport").GetContent("now"), "Agent").Element("Containers").Descendants("Container"));

            XElement portal = agent(content, "Portal");
            Assert.Equal("Person_sync-rule", (string)portal.Element("Join").Element("JoinProfile").Attribute("JoinObject"));
            Assert.Equal("Sync Rule - Direct", (string)portal.Element("ImportFlows").Descendants("AttributeFlow").Single().Attribute("RuleName"));
            // Each export flow is read as rule name, AllowNulls and flow value. The constant flows
            // carry no value, and flows from sync rules are prefixed "Sync Rule - ".
            Assert.Equal(new[] { "Direct:False:displayName", "Constant - Employee:False:", "Sync Rule - Constant - Sales:False:", "Sync Rule - Expression:False:accountName" },
                portal.Element("ExportFlows").Descendants("AttributeFlow").Select(f => f.Attribute("RuleName").Value + ":" + f.Attribute("AllowNulls").Value + ":" + f.Value));
        }

        [Fact]
        public void MetaversePrecedenceIndexAndDeletionRules()
        {
            XElement metaverse = documentStubServer().Element("Metaverse");

            XElement[] attributes = metaverse.Element("MvObject").Elements("MvAttribute").ToArray();
            // The three metaverse attributes in stub order: only the first is indexed and only the
            // third is multi-valued.
            Assert.Equal(new[] { "true", "false", "false" }, attributes.Select(a => a.Attribute("Indexed").Value));
            Assert.Equal(new[] { "false", "false", "true" }, attributes.Select(a => a.Attribute("MultiValued").Value));
            Assert.Equal("ranked", (string)attributes[0].Element("Precedence").Attribute("Type"));
            // Ranked precedence lists each source as "agent - object type", in rank order.
            Assert.Equal(new[] { "Corp AD - user", "Portal - Person" }, attributes[0].Element("Precedence").Elements("Ma").Select(m => m.Value));
            XElement rule = metaverse.Element("ObjectDeletionRule");
            Assert.Equal("declared-any", (string)rule.Element("Type"));
            // The declared-any deletion rule names Portal as an agent that is excluded.
            Assert.Equal("Portal", (string)rule.Element("ExcludeMas").Element("ExcludeMa"));

            // The metaverse file is found whatever the case of its extension.
            File.Move(Path.Combine("ServerExport", "MV.XML"), Path.Combine("ServerExport", "MV.xml"));
            // Renaming MV.XML to a lower-case extension must give identical output.
            Assert.Equal(metaverse.ToString(), new Documentation("ServerExport").GetContent("now").Element("Metaverse").ToString());
        }

        [Fact]
        public void PortalExportsAreReducedToPolicyAndSchemaObjects()
        {
            writePortalExport("policy.xml", "ManagementPolicyRule");
            writePortalExport("schema.xml", "AttributeTypeDescription");

            // Constructed only for its side effect on the Portal folder; ServerExport is empty
            // here.
            new Documentation("ServerExport");

            foreach (string file in new[] { "generatedPolicies.xml", "generatedSchema.xml" })
            {
                XElement item = XDocument.Load(Path.Combine("Portal", file)).Root.Elements().Single();
                Assert.Equal("urn:uuid:1", (string)item.Element("ObjectIdentifier"));
                // Each attribute becomes a Name/Value pair. The multi-valued ActionType has its
                // values joined with no separator, so "Create" and "Modify" become "CreateModify".
                Assert.Equal(new[] { "DisplayName=Admins", "ActionType=CreateModify" },
                    item.Elements("Attribute").Select(a => a.Attribute("Name").Value + "=" + a.Attribute("Value").Value));
            }
        }
    }
}
