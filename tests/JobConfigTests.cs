/*
 * Tests JobConfig against a Quartz job file written into a temporary folder for each test. The
 * file holds one job, "Run", and two cron triggers. The tests cover reading the triggers and their
 * cron fields, editing and saving with a backup, validating against the schema embedded in Quartz,
 * GetContent's summary, and the messages for a missing schedule or cron element. TriggerXml and
 * WriteJobFile are public so the Documenter tests can build a job file too.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using OBNEVIK.JobConfiguration;
using Xunit;

namespace OBNEVIK.Tests
{
    public class JobConfigTests : IDisposable
    {
        /// <summary>
        /// Every element in the job file lives in this namespace, so queries on the saved file must
        /// qualify their names with it.
        /// </summary>
        private static readonly XNamespace ns = "http://quartznet.sourceforge.net/JobSchedulingData";
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// A cron trigger of the scheduler's job file, as the schema orders its elements.
        /// </summary>
        public static string TriggerXml(string name, string runConfig, string cron)
        {
            // The run configuration is carried as the job-data-map entry keyed RunConfigName, and
            // the cron expression is split into the Trigger's six fields.
            return "<trigger><cron><name>" + name + "</name><description>About " + name + "</description><job-name>Run</job-name>"
                + "<job-data-map><entry><key>RunConfigName</key><value>" + runConfig + "</value></entry></job-data-map>"
                + "<misfire-instruction>DoNothing</misfire-instruction><cron-expression>" + cron + "</cron-expression></cron></trigger>";
        }

        public static string WriteJobFile(string dir, string schedule)
        {
            string file = Path.Combine(dir, "jobs.xml");
            // The name is always jobs.xml, so the backup pattern below can match on "jobs_".
            File.WriteAllText(file, "<job-scheduling-data xmlns='" + ns.NamespaceName + "' version='2.0'>" + schedule + "</job-scheduling-data>");
            return file;
        }

        private JobConfig load()
        {
            // Both triggers refer to the job "Run" by job-name; the job's own name element comes
            // before theirs.
            return new JobConfig(WriteJobFile(dir, "<schedule><job><name>Run</name><job-type>Sync.Run, Sync</job-type></job>"
                + TriggerXml("Nightly", "Full Import", "0 30 2 * * ?") + TriggerXml("Hourly", "Delta Import", "0 0 * * * ?") + "</schedule>"));
        }

        [Fact]
        public void ReadsEachTriggerWithItsRunConfigurationAndCronFields()
        {
            JobConfig config = load();

            // Keys come back in file order.
            Assert.Equal(new[] { "Nightly", "Hourly" }, config.Triggers.Keys);
            Trigger nightly = config.Triggers["Nightly"];
            Assert.Equal("About Nightly", nightly.Description);
            Assert.Equal("Full Import", nightly.RunConfigName);
            // "0 30 2 * * ?" splits in order into seconds, minutes, hours, day of month, month and
            // day of week, meaning 02:30:00 every day.
            Assert.Equal(new[] { "0", "30", "2", "*", "*", "?" },
                new[] { nightly.Seconds, nightly.Minutes, nightly.Hours, nightly.DayOfMonth, nightly.Month, nightly.DayOfWeek });
        }

        [Fact]
        public void EditsAreSavedAndThePreviousFileIsBackedUp()
        {
            JobConfig config = load();
            string before = File.ReadAllText(config.ConfigFile);

            config.AddTrigger("Weekly");
            config.Triggers["Weekly"].RunConfigName = "Export";
            config.RenameTrigger("Hourly", "Every hour");
            // Renaming onto a name already in use throws and leaves both triggers as they were.
            Assert.Throws<ArgumentException>(() => config.RenameTrigger("Weekly", "Every hour"));
            config.Triggers["Every hour"].Minutes = "15";
            config.DeleteTrigger("Nightly");
            config.Save();

            XElement schedule = XDocument.Load(config.ConfigFile).Root.Element(ns + "schedule");
            // Skip(1) passes over the job's name. The renamed trigger keeps its place, Weekly is
            // appended, and Nightly is gone.
            Assert.Equal(new[] { "Every hour", "Weekly" }, schedule.Descendants(ns + "name").Skip(1).Select(n => n.Value));
            // The first cron is now the renamed hourly trigger with minutes set to 15.
            Assert.Equal("0 15 * * * ?", (string)schedule.Descendants(ns + "cron-expression").First());
            Assert.Equal("Export", (string)schedule.Descendants(ns + "value").Last());
            // A trigger added without a description gets "Description of" followed by its name.
            Assert.Equal("Description of Weekly", (string)schedule.Descendants(ns + "description").Last());

            string backup = Assert.Single(Directory.GetFiles(dir, "jobs_*.xml"));
            // The backup is named jobs_ followed by eight digits, an underscore and six digits,
            // and it holds the file exactly as it was before the save.
            Assert.Matches(@"jobs_\d{8}_\d{6}\.xml$", backup);
            Assert.Equal(before, File.ReadAllText(backup));
        }

        [Fact]
        public void ValidatesAgainstTheQuartzSchema()
        {
            string schemaFile = Path.Combine(dir, "job_scheduling_data_2_0.xsd");
            // The schema is copied out of the Quartz assembly's embedded resource to a file,
            // because Validate takes a path.
            using (Stream schema = typeof(Quartz.IScheduler).Assembly.GetManifestResourceStream("Quartz.Xml.job_scheduling_data_2_0.xsd"))
            using (FileStream file = File.Create(schemaFile))
            {
                schema.CopyTo(file);
            }
            JobConfig config = load();
            Assert.True(config.Validate(schemaFile));

            // A trigger given a schedule but no run configuration leaves its entry without a value.
            config.AddTrigger("Weekly");
            Trigger weekly = config.Triggers["Weekly"];
            weekly.Seconds = weekly.Minutes = weekly.Hours = "0";
            weekly.DayOfMonth = "?";
            weekly.Month = "*";
            weekly.DayOfWeek = "SUN";
            Assert.False(config.Validate(schemaFile));
        }

        [Fact]
        public void GetContentListsEachTrigger()
        {
            XElement content = load().GetContent();

            Assert.Equal("RunConfig", content.Name);
            XElement hourly = content.Elements("Trigger").Last();
            Assert.Equal("Hourly", (string)hourly.Attribute("Name"));
            Assert.Equal("About Hourly", (string)hourly.Element("Description"));
            Assert.Equal("Delta Import", (string)hourly.Element("RunConfigName"));
            Assert.Equal("0 0 * * * ?", (string)hourly.Element("CronExpression"));
        }

        [Fact]
        public void MissingScheduleOrCronThrows()
        {
            // A file with no schedule element, and a trigger with no cron element, each fail in
            // the constructor with a plain Exception naming the missing element.
            Assert.Equal("Element schedule is null.", Assert.Throws<Exception>(() => new JobConfig(WriteJobFile(dir, ""))).Message);
            Assert.Equal("Element cron is null.",
                Assert.Throws<Exception>(() => new JobConfig(WriteJobFile(dir, "<schedule><trigger /></schedule>"))).Message);
        }
    }
}
