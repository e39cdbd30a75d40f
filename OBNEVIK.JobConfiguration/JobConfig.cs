/*
 * Reads and edits a Quartz.NET job scheduling data XML file and keeps an in-memory index of its
 * triggers. JobConfig loads the document, holds its schedule element and indexes each trigger
 * child by name as a Trigger that wraps that same element. Trigger setters write every change
 * straight into the shared XML tree, so Save only has to serialize the document. Adding, deleting
 * and renaming go through JobConfig, which keeps the dictionary keys and the XML in step.
 * GetContent builds a separate summary element from the triggers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.ComponentModel;
using OBNEVIK.Utils.Xml;

namespace OBNEVIK.JobConfiguration
{
    public class JobConfig
    {

        /// <summary>
        /// xmlConfig is the whole document and schedule is its schedule element; Trigger objects
        /// hold elements inside this same tree, so edits made through them appear in what Save
        /// writes.
        /// </summary>
        private XDocument xmlConfig;
        private XElement schedule;
        private string configFile;
        /// <summary>
        /// Keyed by each trigger's Name; the key must change together with Name, which
        /// RenameTrigger handles.
        /// </summary>
        private Dictionary<string, Trigger> triggers;
        private XNamespace ns;

        public string ConfigFile
        {
            get { return configFile; }
            private set { configFile = value; }
        }

        public Dictionary<string, Trigger> Triggers
        {
            get { return triggers; }
            private set { triggers = value; }
        }

        public XNamespace Ns
        {
            get { return ns; }
            private set { ns = value; }
        }

        public JobConfig(string configFile)
        {
            // Every element lookup and every element created here and in the triggers uses this
            // namespace, so elements in any other namespace are not found.
            this.Ns = "http://quartznet.sourceforge.net/JobSchedulingData";
            this.ConfigFile = configFile;

            // When the file does not exist, an empty schedule is started; Save writes it there.
            if (File.Exists(ConfigFile))
            {
                xmlConfig = XDocument.Load(configFile);
                // A root without a schedule child in Ns throws rather than getting a schedule
                // added.
                if (xmlConfig.Root.Element(Ns+"schedule")!=null)
                {
                    schedule = xmlConfig.Root.Element(Ns+"schedule");

                    // Duplicate trigger names make ToDictionary throw ArgumentException, and a
                    // trigger lacking cron, job-data-map or entry makes the Trigger constructor
                    // throw.
                    Triggers = schedule.Elements(Ns+"trigger").Select(t => new Trigger(t,Ns)).ToDictionary(t => t.Name, t => t);
                }else
                {
                    throw new Exception("Element schedule is null.");

                }

            }else
            {
                schedule = new XElement(Ns + "schedule");
                // A new document gets root job-scheduling-data with version 2.0 and has no
                // triggers until AddTrigger is called.
                xmlConfig = new XDocument(new XElement(Ns + "job-scheduling-data", new XAttribute("version", "2.0"), schedule));
                Triggers = new Dictionary<string, Trigger>();
            }
        }

        public void Save()
        {

            // The backup copy is made before overwriting, so the previous contents survive. For
            // "C:\jobs\quartz.config" the backup is "C:\jobs\quartz_yyyyMMdd_HHmmss.xml".
            // When Save runs twice within the same second, the first backup of that second is kept.
            string backup = String.Format("{0}_{1}.xml",Path.Combine(Path.GetDirectoryName(this.ConfigFile) ?? "", Path.GetFileNameWithoutExtension(this.ConfigFile)),DateTime.Now.ToString("yyyyMMdd_HHmmss"));
            if (File.Exists(this.ConfigFile) && !File.Exists(backup))
            {
                File.Copy(this.ConfigFile, backup);
            }

            // The whole document is written, including edits made through Trigger setters and
            // removed triggers; nothing reaches disk before this call.
            xmlConfig.Save(this.ConfigFile);
        }

        public void DeleteTrigger(string name)
        {
            // An unknown name throws KeyNotFoundException before anything changes; the element is
            // detached from the document first, then the dictionary entry is removed.
            Triggers[name].DeleteConfig();
            Triggers.Remove(name);
        }

        public void AddTrigger(string name)
        {
            Trigger trigger = new Trigger(name,Ns);
            
            // The dictionary is updated first, so a duplicate name throws ArgumentException before
            // the XML gets a second trigger element. The new trigger has empty time fields, so its
            // cron-expression is five spaces, and it has no run configuration value until
            // RunConfigName is set.
            Triggers.Add(name, trigger);

            schedule.Add(trigger.XmlConfig);
        }

        public void RenameTrigger(string oldName, string newName)
        {
            // An unknown oldName throws KeyNotFoundException here.
            Trigger trigger = Triggers[oldName];
            
            // A name another trigger already uses throws ArgumentException before anything is changed.
            if (newName != oldName && Triggers.ContainsKey(newName))
            {
                throw new ArgumentException(String.Format("A trigger named '{0}' already exists.", newName));
            }

            // The setter rewrites the name element in the XML before the dictionary is rekeyed;
            // when newName equals oldName the entry is removed and added back unchanged.
            trigger.Name = newName;
            Triggers.Remove(oldName);
            Triggers.Add(newName, trigger);
        }

        public bool Validate(string schemaFile)
        {

            // The in-memory document is passed, so unsaved edits are validated too.
            return XmlUtils.Validate(xmlConfig,Ns,schemaFile);
        }

        /// <summary>
        /// The schedule for the documentation: one Trigger element per trigger with its name,
        /// description, run configuration name and cron expression.
        /// </summary>
        public XElement GetContent()
        {
            // Name, description and run configuration come from the Trigger fields, while the cron
            // expression is read back from the XML, which the time setters keep current.
            return new XElement("RunConfig",
                                Triggers.Values.Select(t => new XElement("Trigger",
                                    new XAttribute("Name", t.Name),
                                    new XElement("Description", t.Description),
                                    new XElement("RunConfigName", t.RunConfigName),
                                    new XElement("CronExpression", XmlUtils.GetElementStringValue(t.XmlConfig.Element(Ns + "cron"), Ns + "cron-expression")))));
        }

    }

    /// <summary>
    /// Each field mirrors a value in the trigger's XML, and each setter also writes into the cron
    /// element so the XML keeps up with the fields. The time setters each rebuild the whole
    /// cron-expression from all six fields plus year.
    /// </summary>
    public class Trigger
    {
        private string name;
        private string description;
        private string runConfigName;
        private string seconds;
        private string minutes;
        private string hours;
        private string dayOfMonth;
        private string month;
        private string dayOfWeek;
        private string year;

        /// <summary>
        /// cron is the cron child of xmlConfig and runConfig the first entry of its job-data-map;
        /// setters write into these rather than into xmlConfig directly.
        /// </summary>
        private XElement cron;
        private XElement runConfig;
        private XNamespace ns;
        private XElement xmlConfig;

        public string Name
        {
            get { return name; }
            set {
                name = value;
                // SetElementValue replaces the name element's text, or adds the element if it is
                // missing.
                cron.SetElementValue(Ns + "name", value);
            }
        }

        public string Description
        {
            get { return description; }
            set { description = value;
            cron.SetElementValue(Ns + "description", value);
            }
        }

        public string RunConfigName
        {
            get { return runConfigName; }
            set
            {
                runConfigName = value;
                // The value element sits beside the key RunConfigName inside the entry; a new
                // trigger has no value element until this setter first runs.
                runConfig.SetElementValue(Ns + "value", value);
            }
        }

        public string Seconds
        {
            get { return seconds; }
            set
            {
                seconds = value;
                // Any single change rebuilds the full expression: with Seconds "0", Minutes "30",
                // Hours "6" and the other three "*", it becomes "0 30 6 * * *".
                cron.SetElementValue(Ns + "cron-expression", getCronExpression());
            }
        }

        public string Minutes
        {
            get { return minutes; }
            set { minutes = value;
            cron.SetElementValue(Ns + "cron-expression", getCronExpression());
            }
        }

        public string Hours
        {
            get { return hours; }
            set { hours = value;
            cron.SetElementValue(Ns + "cron-expression", getCronExpression());
            }
        }

        public string DayOfMonth
        {
            get { return dayOfMonth; }
            set { dayOfMonth = value;
            cron.SetElementValue(Ns + "cron-expression", getCronExpression());
            }
        }

        public string Month
        {
            get { return month; }
            set { month = value;
            cron.SetElementValue(Ns + "cron-expression", getCronExpression());
            }
        }

        public string DayOfWeek
        {
            get { return dayOfWeek; }
            set { dayOfWeek = value;
            cron.SetElementValue(Ns + "cron-expression", getCronExpression());
            }
        }

        public XNamespace Ns
        {
            get { return ns; }
            private set { ns = value; }
        }

        public XElement XmlConfig
        {
            get { return xmlConfig; }
            private set { xmlConfig = value; }
        }



        public Trigger()
        {
            // Every element here is in the namespace named "empty" rather than the schedule's
            // namespace, and the trigger is not attached to any document; all fields are empty, so
            // cron-expression is five spaces.
            Ns = "empty";
            name = "";
            seconds = "";
            minutes = "";
            hours = "";
            dayOfMonth = "";
            month = "";
            dayOfWeek = "";
            description = "";

            runConfig = new XElement(Ns + "entry",
                                new XElement(Ns + "key", "RunConfigName"));
            cron = new XElement(Ns + "cron",
                                new XElement(Ns + "name", name),
                                new XElement(Ns + "description", description),
                                new XElement(Ns + "job-name", "Run"),
                                new XElement(Ns + "job-data-map", runConfig),
                                new XElement(Ns + "misfire-instruction", "DoNothing"),
                                new XElement(Ns + "cron-expression", getCronExpression()));

            XmlConfig = new XElement(Ns + "trigger", cron);
        }

        public Trigger(XElement config, XNamespace ns)
        {

            Ns = ns;
            // The passed element is kept, not copied, so setters edit the loaded document.
            XmlConfig = config;
            
            if (XmlConfig.Element(ns + "cron") != null)
            {
                cron = XmlConfig.Element(ns + "cron");

                name = XmlUtils.GetElementStringValue(cron, ns + "name");
                description = XmlUtils.GetElementStringValue(cron, ns + "description");
                if (cron.Element(ns + "job-data-map") != null)
                {
                    
                    if (cron.Element(ns + "job-data-map").Element(ns+"entry") != null)
                    {
                        // Only the first entry in job-data-map is used. Assigning through
                        // RunConfigName writes the value it just read back into that same entry.
                        runConfig = cron.Element(ns + "job-data-map").Element(ns + "entry");
                        RunConfigName = XmlUtils.GetElementStringValue(runConfig, ns + "value");

                    }else
                    {
                        throw new Exception("Element entry is null.");
                    }

                }else
                {
                    throw new Exception("Element job-data-map is null.");
                }
                
                
                // Splits on single spaces. Fewer than six fields throws IndexOutOfRangeException.
                // Doubled spaces yield empty fields, as a trigger with unset fields is written.
                // Anything after the sixth field, such as a year, is kept after the six.
                string[] times = XmlUtils.GetElementStringValue(cron, ns+"cron-expression").Split(' ');
                // year must be set before the setters below because each of them rebuilds
                // cron-expression with it; six fields give an empty year, and seven give a space
                // followed by the seventh.
                year = string.Concat(times.Skip(6).Select(t => " " + t));
                
                // Each assignment rewrites cron-expression, and later fields are still null until
                // assigned. Only after DayOfWeek does the text match the loaded one again, because
                // the split and rejoin round-trip it exactly: "0 0 12 * * ?" is written back as "0
                // 0 12 * * ?".
                Seconds = times[0];
                Minutes = times[1];
                Hours = times[2];
                DayOfMonth = times[3];
                Month = times[4];
                DayOfWeek = times[5];
                
            }else
            {
                throw new Exception("Element cron is null.");
            }
        }

        public Trigger(string name, XNamespace ns)
        {
            Ns = ns;
            // Fields are assigned directly rather than through the setters, because cron and
            // runConfig do not exist yet and the setters write into them.
            this.name = name;
            seconds = "";
            minutes = "";
            hours = "";
            dayOfMonth = "";
            month = "";
            dayOfWeek = "";
            // For the name Nightly the description becomes "Description of Nightly".
            description = string.Format("Description of {0}", name);

            runConfig = new XElement(ns + "entry",
                                new XElement(ns + "key", "RunConfigName"));
            cron = new XElement(ns + "cron",
                                new XElement(ns + "name", name),
                                new XElement(ns + "description", description),
                                new XElement(ns + "job-name", "Run"),
                                new XElement(ns + "job-data-map", runConfig),
                                new XElement(ns + "misfire-instruction", "DoNothing"),
                                new XElement(ns + "cron-expression", getCronExpression()));
               
            XmlConfig = new XElement(ns + "trigger", cron);
        }

        public void DeleteConfig()
        {
            // JobConfig.DeleteTrigger relies on this to drop the trigger from the saved document;
            // when the element has no parent, XNode.Remove throws InvalidOperationException.
            XmlConfig.Remove();
        }

        private string getCronExpression()
        {
            // Yields six space-separated fields in the order seconds, minutes, hours, day of month,
            // month, day of week, followed by the year when the loaded expression had one.
            return String.Format("{0} {1} {2} {3} {4} {5}{6}", Seconds, Minutes, Hours, DayOfMonth, Month, DayOfWeek, year);
        }
    }
}
