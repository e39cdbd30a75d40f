/*
 * Builds a documentation model of one management agent from sections of its XML configuration and
 * renders it back as a single "ManagementAgent" XElement. A caller uses a concrete subclass, calls
 * Initialize with the id and name to create the collections, passes each configuration section to
 * the matching Initialize* method, and finally calls GetContent. References to rules-extension
 * code become HTML anchor strings pointing into a Help/html folder. Those anchors are built from a
 * prefix that InitializeExtension derives from the assembly name, so InitializeExtension has to
 * run before the methods that link to extension members for the links to carry that prefix.
 * Subclasses supply the server-specific section and can read per-partition custom data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using OBNEVIK.Documenter.Objects;
using OBNEVIK.Utils.Xml;

namespace OBNEVIK.Documenter.ManagementAgent
{
	public abstract class MaConfig
	{
		protected string server { get; set; }
		protected string user { get; set; }
		public string ID { get; private set; }
		public string Name { get; private set; }
		public string Type { get; set; }
		public string Description { get; set; }

		/// <summary>
		/// Holds the object-classes element of the last selected partition seen by
		/// InitializePartitions, because each selected partition overwrites it.
		/// </summary>
		private XElement selectedObjectsXml;
		public XElement SelectedAttributesXml { get; set; }
		public List<string> Partitions { get; set; }
		public List<string> RunProfiles { get; set; }
		private string extension;
		private string deprovisionAction;
		private string dllLink;
		/// <summary>
		/// Prefix of the help-topic names built in InitializeExtension and combined into dllLink.
		/// </summary>
		private const string EXTENSIONS_NAMESPACE = "OBNEVIK_Extensions_";
		private List<ProjectionRule> projectionRules;
		private List<AttributeFlowSet> exportFlows;
		private List<FilterSet> connectorFilter;
		/// <summary>
		/// Keyed by connector-space object type in a case-insensitive, current-culture way, so
		/// mappings for "User" and "user" land in the same flow set.
		/// </summary>
		private Dictionary<string, AttributeFlowSet> importFlows;
		/// <summary>
		/// The key is cd-object-type, optionally followed by "_" and the first criterion's
		/// join-cri-type. Keys are case-sensitive, and a repeated key makes Dictionary.Add throw.
		/// </summary>
		private Dictionary<string, List<JoinRule>> joinRules;
		/// <summary>
		/// true maps to included containers and false to excluded ones. Only the first selected
		/// partition's lists are stored here.
		/// </summary>
		private Dictionary<bool, List<string>> selectedContainers;

		public XElement GetContent()
		{
			// Initialize must run first. selectedContainers[true] and [false] exist only after a
			// selected partition is processed; with none selected, both container lists are empty.
			return new XElement("ManagementAgent",
								new XAttribute("Name", Name),
								new XElement("ID", ID),
								new XElement("Type", Type),
								new XElement("Description", Description),
								new XElement("Extension", extension),
								new XElement("Deprovision", deprovisionAction),
								SelectedAttributesXml,
								selectedObjectsXml,
								GetServerConfigurationContent(),
								new XElement("Join",
											 from joinObj in joinRules.Keys
											 select
												 new XElement("JoinProfile", new XAttribute("JoinObject", joinObj),
															  from rule in joinRules[joinObj]
															  select rule.GetContent())),
								new XElement("Projection",
											 from rule in projectionRules
											 select rule.GetContent()),
								new XElement("ExportFlows",
											 from flowSet in exportFlows
											 select flowSet.GetContent()),
								new XElement("ImportFlows",
											 from flowSet in importFlows.Values
											 select flowSet.GetContent()),
								new XElement("Partitions", from partition in Partitions
														   select new XElement("Partition", partition)),
								new XElement("ConnectorFilter",
											 from set in connectorFilter
											 select set.GetContent()),
								new XElement("Containers",
											 new XElement("Included",
														  from container in selectedContainers.GetValueOrDefault(true, new List<string>())
														  select new XElement("Container", container)),
											 new XElement("Excluded",
														  from container in selectedContainers.GetValueOrDefault(false, new List<string>())
														  select new XElement("Container", container))),
								new XElement("RunProfiles",
											 from profile in RunProfiles
											 select new XElement("Profile", profile)));
		}

		public abstract void InitializeConfigurationDetails(XElement configurationDetailsXml);

		public abstract XElement GetServerConfigurationContent();

		/// <summary>
		/// Empty by default. InitializePartitions calls it once for each selected partition,
		/// passing that partition's custom-data element.
		/// </summary>
		protected virtual void InitializePreferredDomainControllers(XElement preferredDcXml)
		{
		}

		/// <summary>
		/// Must run before any other Initialize* method or GetContent, because it creates every
		/// collection. Calling it again discards everything collected so far. Export flows and
		/// projection rules start as empty lists so GetContent still works when those sections have
		/// no elements.
		/// </summary>
		public void Initialize(string id, string name)
		{
			ID = id;
			Name = name;
			importFlows = new Dictionary<string, AttributeFlowSet>(StringComparer.CurrentCultureIgnoreCase);
			connectorFilter = new List<FilterSet>();
			joinRules = new Dictionary<string, List<JoinRule>>();
			selectedContainers = new Dictionary<bool, List<string>>();
			Partitions = new List<string>();
			RunProfiles = new List<string>();
			projectionRules = new List<ProjectionRule>();
			exportFlows = new List<AttributeFlowSet>();
		}

		public void AddImportFlow(XElement attributeMapping, string mvAttribute, string csObjectType, string mvObjectType)
		{
			// The first mapping for a connector-space type creates its flow set and fixes its
			// metaverse type. Later calls for the same type only append flows and ignore
			// mvObjectType.
			if (importFlows.ContainsKey(csObjectType))
			{
				var flow = new AttributeFlow();
				flow.TargetAttribute = mvAttribute;
				flow.SourceAttributes = getSrcAttributes(attributeMapping);
				flow.RuleName = getRuleName(attributeMapping);
				importFlows[csObjectType].AttributeFlows.Add(flow);
			}
			else
			{
				var flowSet = new AttributeFlowSet();
				flowSet.ConnectorSpaceObjectType = csObjectType;
				flowSet.MetaverseObjectType = mvObjectType;
				flowSet.AttributeFlows = new List<AttributeFlow>();

				var flow = new AttributeFlow();
				flow.TargetAttribute = mvAttribute;
				flow.SourceAttributes = getSrcAttributes(attributeMapping);
				flow.RuleName = getRuleName(attributeMapping);
				flowSet.AttributeFlows.Add(flow);

				importFlows.Add(csObjectType, flowSet);
			}
		}

		public void InitializeExtension(XElement extensionXml)
		{
			// A missing or childless extension element is shown as "None.", and dllLink then stays
			// unset.
			if (extensionXml != null && extensionXml.HasElements)
			{
				string assemblyName = extensionXml.Element("assembly-name").Value;
				// Example: assembly-name "My.Rules.dll" gives dllLink
				// "OBNEVIK_Extensions_My_Rules_", a prefix that member link targets append a
				// method name to; the type link trims the trailing "_".
				dllLink = EXTENSIONS_NAMESPACE + assemblyName.Replace(".dll", "_").Replace(".", "_");
				extension = getLink("T_" + dllLink.TrimEnd('_'), assemblyName);
			}
			else
			{
				extension = "None.";
			}			
		}

		public void InitializeConnectorFilter(XElement connectorConfig)
		{
			if (connectorConfig != null && connectorConfig.HasElements)
			{
				foreach (
					var filterSetXml in connectorConfig.Elements("filter-set"))
				{
					var set = new FilterSet();
					set.ObjectType = filterSetXml.Attribute("cd-object-type").Value;

					// The type attribute is compared case-sensitively. A value other than
					// "declared" or "scripted" still adds a set carrying only its ObjectType.
					if (filterSetXml.Attribute("type").Value.Equals("declared"))
					{
						set.Type = "Declared";
						if (filterSetXml.Attribute("import-filter") != null && filterSetXml.Attribute("import-filter").Value.Equals("1"))
						{
							set.Type = "Declared (Import Filter)";
						}
						// Each filter-alternative becomes one inner list of conditions in
						// set.Filters, keeping the alternatives separate.
						foreach (var alternative in filterSetXml.Elements("filter-alternative"))
						{
							var filters = alternative.Elements("condition").Select(condition => new Condition
																									{
																										Attribute = condition.Attribute("cd-attribute").Value,
																										Operation = condition.Attribute("operator").Value,
																										Value = condition.Element("value").Value
																									}).ToList();
							set.Filters.Add(filters);
						}
					}
					else if (filterSetXml.Attribute("type").Value.Equals("scripted"))
					{
						var method = "Microsoft_MetadirectoryServices_IMASynchronization_FilterForDisconnection";
						// Links to the help topic of the extension's FilterForDisconnection member
						// instead of listing conditions.
						set.Type = getLink("M_" + dllLink + method, "Determined in rules extension.");
					}
					connectorFilter.Add(set);
				}
			}
		}

		public void InitializePartitions(XElement partitionXml)
		{
			// First pass: collects every selected partition, along with its domain-controller
			// data, containers and object classes.
			foreach (XElement partition in partitionXml.Elements("partition"))
			{
				if (partition.Element("selected").Value.Equals("1"))
				{
					Partitions.Add(partition.Element("name").Value);
					InitializePreferredDomainControllers(partition.Element("custom-data"));
					// Only the first selected partition's inclusions and exclusions are kept,
					// because initializeSelectedContainers ignores keys that already exist.
					initializeSelectedContainers(partition.Element("filter").Element("containers"));
					selectedObjectsXml = partition.Element("filter").Element("object-classes");
				}
			}

			// Runs only after every selected partition has been processed, so the exclusion list
			// already exists. For example, if the exclusions hold "X" and a partition named "X" is
			// deselected, "X" is dropped from the list.
			foreach (XElement partition in partitionXml.Elements("partition"))
			{
				if (partition.Element("selected").Value.Equals("0"))
				{
					removeDeselectedPartitionFromContainers(partition.Element("name").Value);
				}
			}
		}

		private void initializeSelectedContainers(XElement containers)
		{
			// Both the exclusions and inclusions child elements have to be present under
			// containers.
			var excludedContainers = (from c in containers.Element("exclusions").Elements("exclusion") select c.Value).ToList();
			var includedContainers = (from c in containers.Element("inclusions").Elements("inclusion") select c.Value).ToList();

			if (!selectedContainers.ContainsKey(true))
			{
				selectedContainers.Add(true, includedContainers);
			}

			if (!selectedContainers.ContainsKey(false))
			{
				selectedContainers.Add(false, excludedContainers);
			}
		}

		private void removeDeselectedPartitionFromContainers(string deselectedPartition)
		{
			// With no selected partition there is no exclusion list, so nothing is removed.
			// List.Remove drops only the first matching entry.
			if (selectedContainers.ContainsKey(false))
			{
				selectedContainers[false].Remove(deselectedPartition);
			}
		}

		public void InitializeRunProfiles(XElement runProfilesXml)
		{
			foreach (var configTask in runProfilesXml.Elements("run-configuration"))
			{
				RunProfiles.Add(configTask.Element("name").Value);
			}
		}

		public void InitializeDeprovisioning(XElement deprovisionConfig)
		{
			// A declared deprovision shows its action text, and a scripted one links to the
			// extension's Deprovision member. Any other type, compared case-sensitively, shows
			// "Unknown.".
			if (deprovisionConfig.Attribute("type").Value.Equals("declared"))
			{
				deprovisionAction = deprovisionConfig.Element("action").Value;
			}
			else if (deprovisionConfig.Attribute("type").Value.Equals("scripted"))
			{
				var method = "Microsoft_MetadirectoryServices_IMASynchronization_Deprovision";
				deprovisionAction = getLink("M_" + dllLink + method, "Determined with a rules extension.");
			}
			else
				deprovisionAction = "Unknown.";
		}

		public void InitializeExportFlows(XElement exportFlowsConfig)
		{
			// An empty section leaves exportFlows unchanged, which is the empty list from
			// Initialize. A section with elements replaces the whole list.
			if (exportFlowsConfig.HasElements)
			{
				exportFlows = exportFlowsConfig.Elements("export-flow-set")
					.Select(xmlFlowSet => new AttributeFlowSet
						{
							ConnectorSpaceObjectType = xmlFlowSet.Attribute("cd-object-type").Value,
							MetaverseObjectType = xmlFlowSet.Attribute("mv-object-type").Value,
							AttributeFlows = xmlFlowSet.Elements("export-flow").Select(flow => new AttributeFlow
							{
								TargetAttribute = flow.Attribute("cd-attribute").Value,
								SourceAttributes = getSrcAttributes(flow),
								RuleName = getRuleName(flow),
								AllowNulls = getAllowNulls(flow)
							}).ToList()
						}).ToList();
			}
		}

		/// <summary>
		/// Inverts suppress-deletions: "true" gives false and "false" gives true, while a missing
		/// attribute gives false. Convert.ToBoolean accepts only true or false text in any letter
		/// case and throws FormatException for anything else, such as "1".
		/// </summary>
		private bool getAllowNulls(XElement flow)
		{
			if (flow.Attribute("suppress-deletions") != null)
			{
				return !Convert.ToBoolean(flow.Attribute("suppress-deletions").Value);
			}
			return false;
		}

		public void InitializeProjectionRules(XElement projectionConfig)
		{
			// As with export flows, a childless section keeps the previous list. Otherwise it is
			// rebuilt with one rule per class-mapping.
			if (projectionConfig.HasElements)
			{
				projectionRules = projectionConfig.Elements("class-mapping")
					.Select(mapping => new ProjectionRule
						{
							MappingType = mapping.Attribute("type").Value,
							MetaverseObjectType = getObjectType(mapping),
							SourceObjectType = mapping.Attribute("cd-object-type").Value
						}).ToList();
			}
		}

		public void InitializeJoinRules(XElement joinXml)
		{
			if (joinXml.HasElements)
			{
				foreach (var joinProfile in joinXml.Elements("join-profile"))
				{
					// Example: cd-object-type "A" with join-cri-type "B" gives key "A_B". Only the
					// first join-criterion's join-cri-type is consulted.
					var key = joinProfile.Attribute("cd-object-type").Value;
					if (joinProfile.Element("join-criterion").Attribute("join-cri-type") != null)
					{
						key += "_" + joinProfile.Element("join-criterion").Attribute("join-cri-type").Value;
					}
					// Produces one JoinRule per join-criterion. Each resolution needs at least one
					// script-context descendant, since First() throws when there is none.
					var joinRulesForObject = joinProfile.Elements("join-criterion").Select(joinCriterion => new JoinRule
																											{
																												MvAttribute = joinCriterion.Element("search").Elements("attribute-mapping").Select(m => m.Attribute("mv-attribute").Value).ToList(),
																												SrcAttribute = getJoinSrcAttributes(joinCriterion.Element("search")),
																												RuleNames = getRuleNames(joinCriterion.Element("search")),
																												Resolution = getResolution(joinCriterion.Element("resolution").Descendants("script-context").First().Value)
																											}).ToList();
					joinRules.Add(key, joinRulesForObject);
				}
			}
		}

		/// <summary>
		/// Returns one name per attribute-mapping, in the same order as MvAttribute. SrcAttribute
		/// is flattened across mappings, so its count can differ.
		/// </summary>
		private List<string> getRuleNames(XElement joinSearch)
		{
			var names = new List<string>();
			foreach (XElement attributeMapping in joinSearch.Elements("attribute-mapping"))
			{
				names.Add(getRuleName(attributeMapping));
			}
			return names;
		}

		/// <summary>
		/// Concatenates the source attributes of every mapping into one list, so the boundaries
		/// between mappings are lost.
		/// </summary>
		private List<string> getJoinSrcAttributes(XElement joinSearch)
		{
			var attributes = new List<string>();
			foreach (var attributeMapping in joinSearch.Elements("attribute-mapping"))
			{
				attributes.AddRange(getSrcAttributes(attributeMapping));
			}
			return attributes;
		}

		/// <summary>
		/// Turns the resolution script context into a link to the extension member with that name,
		/// shown under the same text.
		/// </summary>
		private string getResolution(string resolution)
		{
			if (resolution != null)
			{
				return getLink("M_" + dllLink + resolution, resolution);
			}
			return string.Empty;
		}

		/// <summary>
		/// A mapping with child elements names its metaverse type directly. A childless mapping is
		/// treated as decided by the extension's ShouldProjectToMV member.
		/// </summary>
		private string getObjectType(XElement mapping)
		{
			if (mapping.HasElements)
			{
				return mapping.Element("mv-object-type").Value;
			}

			var method = "Microsoft_MetadirectoryServices_IMASynchronization_ShouldProjectToMV";
			return getLink("M_" + dllLink + method, "Determined in rules extension.");
		}

		/// <summary>
		/// Checked in order: direct, then scripted, then sync-rule mappings. A sync-rule mapping of
		/// type "constant", a constant mapping, or an unknown mapping yields an empty list.
		/// </summary>
		private List<string> getSrcAttributes(XElement attributeMapping)
		{
			if (attributeMapping.Elements("direct-mapping").Count() > 0)
			{
				return attributeMapping.Element("direct-mapping").Elements("src-attribute").Select(att => att.Value).ToList();
			}
			
			if (attributeMapping.Elements("scripted-mapping").Count() > 0)
			{
				return attributeMapping.Element("scripted-mapping").Elements("src-attribute").Select(att => att.Value).ToList();
			}

			if (attributeMapping.Elements("sync-rule-mapping").Count() > 0)
			{
				var mappingType = XmlUtils.GetAttributeStringValue(attributeMapping.Element("sync-rule-mapping"), "mapping-type");
				if (mappingType.Equals("direct") || mappingType.Equals("expression"))
				{
					return attributeMapping.Element("sync-rule-mapping").Elements("src-attribute").Select(att => att.Value).ToList();
				}
			}
			return new List<string>();
		}

		/// <summary>
		/// Checked in order: scripted, constant, sync-rule. For example, a scripted mapping with
		/// script-context "M" yields "Rule - " plus a link to "M_" + dllLink + "M". A sync-rule
		/// type other than constant or expression, and any mapping without these children, is
		/// reported as direct.
		/// </summary>
		private string getRuleName(XElement attributeMapping)
		{
			if (attributeMapping.Elements("scripted-mapping").Count() > 0)
			{
				var method = attributeMapping.Element("scripted-mapping").Element("script-context").Value;
				return "Rule - " + getLink("M_" + dllLink + method, method);
			}
			
			if (attributeMapping.Elements("constant-mapping").Count() > 0)
			{
				return "Constant - " + attributeMapping.Element("constant-mapping").Element("constant-value").Value;
			}
			
			if (attributeMapping.Elements("sync-rule-mapping").Count() > 0)
			{
				var mappingType = XmlUtils.GetAttributeStringValue(attributeMapping.Element("sync-rule-mapping"), "mapping-type");
				if (mappingType.Equals("constant"))
				{
					return "Sync Rule - Constant - " + XmlUtils.GetElementStringValue(attributeMapping.Element("sync-rule-mapping").Element("sync-rule-value"));
				}
				else if (mappingType.Equals("expression"))
				{
					return "Sync Rule - Expression";
				}
				else
					return "Sync Rule - Direct";
			}
			return "Direct";
		}

		/// <summary>
		/// Example: target "M_X" with name "Y" gives an anchor to Help/html/M_X.htm showing "Y",
		/// opened in a new window. The name text is inserted as given.
		/// </summary>
		private string getLink(string target, string name)
		{
			return "<a href='Help/html/" + target + ".htm' target='_blank'>" + name + "</a>";
		}
	}
}
