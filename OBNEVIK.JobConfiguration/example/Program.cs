/*
 * Loads the Quartz job file named by the first argument, prints its triggers, and edits the
 * schedule in memory: it adds a "Weekly" trigger, renames "Hourly" and deletes "Nightly". It then
 * writes the schema embedded in the Quartz assembly to a temporary file, prints the changed
 * triggers, and reports whether the edited document validates against that schema. The temporary
 * file is deleted, and the edited configuration is saved whatever the validation result.
 */
using System;
using System.IO;
using OBNEVIK.JobConfiguration;

namespace OBNEVIK.JobConfiguration.Example
{
    /// <summary>
    /// Edits the schedule of a Quartz job file the way a scheduler's editor does.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            // The first argument is required; with no arguments, indexing args throws before
            // anything is read.
            JobConfig config = new JobConfig(args[0]);
            printTriggers(config);

            config.AddTrigger("Weekly");
            // AddTrigger only registers the name, so the new trigger is looked up by that name
            // before its fields are set.
            Trigger weekly = config.Triggers["Weekly"];
            // The six fields form the cron expression "0 0 6 ? * SUN", meaning second 0, minute 0,
            // hour 6, any day of month, every month, on Sunday. Quartz needs "?" in one of the two
            // day fields when the other is given.
            weekly.Seconds = "0";
            weekly.Minutes = "0";
            weekly.Hours = "6";
            weekly.DayOfMonth = "?";
            weekly.Month = "*";
            weekly.DayOfWeek = "SUN";
            weekly.RunConfigName = "Full Synchronization";
            config.RenameTrigger("Hourly", "Every hour");
            config.DeleteTrigger("Nightly");

            // The Quartz package embeds the schema of its job files; it is written out for validation.
            string schemaFile = Path.GetTempFileName();
            using (Stream schema = typeof(Quartz.IScheduler).Assembly.GetManifestResourceStream("Quartz.Xml.job_scheduling_data_2_0.xsd"))
            using (FileStream file = File.Create(schemaFile))
            {
                schema.CopyTo(file);
            }
            Console.WriteLine("Changed:");
            printTriggers(config);
            // Validation only prints its result; Save still runs below even when this prints
            // False.
            Console.WriteLine("Valid: {0}", config.Validate(schemaFile));
            File.Delete(schemaFile);

            config.Save();
            Console.WriteLine("Saved {0} with a backup beside it.", config.ConfigFile);
        }

        private static void printTriggers(JobConfig config)
        {
            foreach (Trigger trigger in config.Triggers.Values)
            {
                Console.WriteLine("{0}: {1}, runs '{2}' at '{3} {4} {5} {6} {7} {8}'", trigger.Name, trigger.Description, trigger.RunConfigName,
                    trigger.Seconds, trigger.Minutes, trigger.Hours, trigger.DayOfMonth, trigger.Month, trigger.DayOfWeek);
            }
        }
    }
}
