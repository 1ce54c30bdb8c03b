/*
 * Holds the method-wide settings (lock mass use, lock mass injection, mass tolerance in ppm,
 * chromatographic peak width and six unit-bearing tolerances) and moves them between method XML,
 * copies, change logs and summaries. Every read, write, comparison and summary step is gated by
 * IsRelevant against the Elements flag set given to the constructor, so an instance only handles
 * its selected settings. Reading takes two steps: DeserializePrepare builds a dictionary in which
 * tolerance nodes are kept whole, then Deserialize reads plain values and passes those nodes to
 * Retrieve. Serialize writes the same names back. GetModifications diffs against a backup
 * instance, and Summarize renders RTF or structured output with caller hooks at fixed positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using System.Runtime.Serialization;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link.PropertyGrids;
using System.Globalization;

namespace Brimerel.MethodEditor.Generic
{
	/******************************************************************/
	public class GlobalSettings : Link.Data.ICopyTo<GlobalSettings>, IDisposable
	{
		// Values as written to methods
		public const string HonourLockMassOff = "off";
		/// <summary>
		/// These strings are written by GetLockMassMode and Summarize and matched exactly, after
		/// trimming, by FindLockMassMode, so editing one changes how stored methods are read back.
		/// </summary>
		public const string HonourLockMassBest = "best";
		public const string HonourLockMassIfAllPresent = "if all present";
		////////////////////////////////////////////////
		// Material XML names
		protected const string XmlNameHonourLockMasses = "Honour_lock_masses";
		protected const string XmlNameMassTolerance = "DD_mass_tolerance_ppm";
		protected const string XmlNameChromPeakWidth = "Chrom_peak_width";
		/// <summary>
		/// These six names are the tolerance nodes that DeserializePrepare keeps whole and that
		/// Retrieve parses through their Mode child.
		/// </summary>
		protected const string XmlNameLockMassTolerance = "DD_lockmass_tolerance";
		protected const string XmlNameInclusionTolerance = "DD_inclusion_tolerance";
		protected const string XmlNameExclusionTolerance = "DD_exclusion_tolerance";
		protected const string XmlNameNeutralLossTolerance = "DD_nloss_tolerance";
		protected const string XmlNameMassTagsTolerance = "DD_mtag_tolerance";
		protected const string XmlNameDynamicExclusionTolerance = "DD_dynamic_exclusion_tolerance";
		protected const string XmlNameLockMassInjection = "Lockmass_injection";
		////////////////////////////////////////////////

		// private
		private decimal m_massTolerance;
		/// <summary>
		/// Backing fields for the five tolerance properties whose setters subscribe
		/// NumberWithUnitChanged to the held object through AssignNumberWithUnit.
		/// </summary>
		private INumberWithUnit m_lockMassTolerances;
		private INumberWithUnit m_inclusionTolerances;
		private INumberWithUnit m_exclusionTolerances;
		private INumberWithUnit m_neutralLossTolerances;
		private INumberWithUnit m_massTagsTolerances;

		// internal
		internal GlobalSettingsElements Elements { get; private set; }
		internal UserRole UserRole { get; set; }
		internal HonourLockMass HonourLockMasses { get; set; }
		internal LockMassInjection LockMassInjection { get; set; }

		/// <summary>
		/// Serialize tags this value with unit s. Deserialize offers ms, min and h with factors
		/// 0.001, 60 and 3600 relative to s, so 2 min corresponds to 120 s.
		/// </summary>
		public decimal ChromPeakWidth { get; set; }

		/******************************************************************/
		private void FireTableToleranceChanged(bool diff)
		{
		}

		/******************************************************************/
		private void NumberWithUnitChanged(object sender, EventArgs e)
		{
			// Raised by any held tolerance object that changes internally, and always forwarded
			// with diff set to true.
			FireTableToleranceChanged(true);
		}

		/******************************************************************/
		private bool AssignNumberWithUnit(ref INumberWithUnit oldObject, INumberWithUnit newObject)
		{
			// Returns true only when the stored reference is replaced. Both null gives false. An
			// old value equal to the new one also gives false, and the old instance stays stored,
			// so a fresh but equal object is neither kept nor subscribed. For example, holding 5
			// ppm and assigning another 5 ppm object changes nothing. Both objects must implement
			// IChanged, or the cast throws.
			if (oldObject != null)
			{
				if (oldObject.Equals(newObject))
					return false;
				((IChanged)oldObject).Changed -= NumberWithUnitChanged;
			}
			else if (newObject == null)
				return false;

			// The handler is detached from the old object before the ref field is overwritten,
			// since the old reference is lost afterwards.
			oldObject = newObject;
			if (newObject != null)
				((IChanged)newObject).Changed += NumberWithUnitChanged;
			return true;
		}

		/******************************************************************/
		internal INumberWithUnit LockMassTolerance
		{
			get { return m_lockMassTolerances; }
			set
			{
				// The five tolerance setters share this pattern: assign through
				// AssignNumberWithUnit, then pass whether the reference changed to
				// FireTableToleranceChanged.
				bool changed = AssignNumberWithUnit(ref m_lockMassTolerances, value);
				FireTableToleranceChanged(changed);
			}
		}

		/******************************************************************/
		internal INumberWithUnit InclusionTolerance
		{
			get { return m_inclusionTolerances; }
			set
			{
				bool changed = AssignNumberWithUnit(ref m_inclusionTolerances, value);
				FireTableToleranceChanged(changed);
			}
		}

		/******************************************************************/
		internal INumberWithUnit ExclusionTolerance
		{
			get { return m_exclusionTolerances; }
			set
			{
				bool changed = AssignNumberWithUnit(ref m_exclusionTolerances, value);
				FireTableToleranceChanged(changed);
			}
		}

		/******************************************************************/
		internal INumberWithUnit NeutralLossTolerance
		{
			get { return m_neutralLossTolerances; }
			set
			{
				bool changed = AssignNumberWithUnit(ref m_neutralLossTolerances, value);
				FireTableToleranceChanged(changed);
			}
		}

		/******************************************************************/
		internal INumberWithUnit MassTagsTolerance
		{
			get { return m_massTagsTolerances; }
			set
			{
				bool changed = AssignNumberWithUnit(ref m_massTagsTolerances, value);
				FireTableToleranceChanged(changed);
			}
		}

		/// <summary>
		/// A plain auto-property that does not go through AssignNumberWithUnit, so no Changed
		/// handler is attached and the setter does not call FireTableToleranceChanged.
		/// </summary>
		internal INumberWithUnit DynamicExclusionTolerance { get; set; }

		/******************************************************************/
		public GlobalSettings(GlobalSettingsElements elements)
		{
			// Flags are stored first. IsRelevant is only consulted later, so the defaults below
			// are set whatever the flags are.
			Elements = elements;

			// set defaults
			HonourLockMasses = HonourLockMass.Best;
			LockMassInjection = LockMassInjection.Off;
			// Default of 10 ppm. Deserialize keeps it whenever the method has no mass tolerance
			// element.
			m_massTolerance = 10m;
			ChromPeakWidth = 0;

			// changed to avoid null checks everywhere
			LockMassTolerance = new NumberWithUnit(0m, "default");
			InclusionTolerance = new NumberWithUnit(0m, "default");
			ExclusionTolerance = new NumberWithUnit(0m, "default");
			NeutralLossTolerance = new NumberWithUnit(0m, "default");
			MassTagsTolerance = new NumberWithUnit(0m, "default");
			DynamicExclusionTolerance = new NumberWithUnit(0m, "default");
		}

		/******************************************************************/
		~GlobalSettings()
		{
			// The finalizer passes false, so the handler detachment below is skipped.
			Dispose(false);
		}

		/******************************************************************/
		protected void Dispose(bool disposeEvenManagedStuff)
		{
			// Assigning null through the setters detaches NumberWithUnitChanged from each held
			// object, so those objects stop referencing this instance through their Changed
			// events. Afterwards these five properties are null, and GetModifications and
			// Summarize expect them to be non-null.
			if (disposeEvenManagedStuff)
			{
				LockMassTolerance = null;
				InclusionTolerance = null;
				ExclusionTolerance = null;
				NeutralLossTolerance = null;
				MassTagsTolerance = null;
			}
		}

		/******************************************************************/
		public void Dispose()
		{
			Dispose(true);
			// Cleanup has already run, so the finalizer call is suppressed.
			GC.SuppressFinalize(this);
		}

		/******************************************************************/
		public void CopyTo(GlobalSettings o)
		{
			// Scalars and enums are copied by value. Tolerances are cloned through Copy so the
			// target never shares objects with this instance, and the target's setters rewire its
			// change handlers to the clones.
			o.UserRole = UserRole;
			o.HonourLockMasses = HonourLockMasses;
			o.LockMassInjection = LockMassInjection;
			o.m_massTolerance = m_massTolerance;
			o.ChromPeakWidth = ChromPeakWidth;
			o.LockMassTolerance = Copy(LockMassTolerance);
			o.InclusionTolerance = Copy(InclusionTolerance);
			o.ExclusionTolerance = Copy(ExclusionTolerance);
			o.NeutralLossTolerance = Copy(NeutralLossTolerance);
			o.MassTagsTolerance = Copy(MassTagsTolerance);
			o.DynamicExclusionTolerance = Copy(DynamicExclusionTolerance);
		}

		/******************************************************************/
		private INumberWithUnit Copy(INumberWithUnit src)
		{
			// Null stays null. Otherwise the copy is always a concrete NumberWithUnit, whatever
			// the type of src.
			INumberWithUnit result = null;
			if (src != null)
				result = new NumberWithUnit(src);
			return result;
		}

		/******************************************************************/
		public bool IsRelevant(GlobalSettingsElements elements)
		{
			// True when any bit of the argument is also set in Elements, so an ORed mask asks
			// whether at least one element is relevant. A zero argument always gives false.
			return (Elements & elements) != 0;
		}

		/******************************************************************/
		/// <summary>
		/// Converts a lock mass mode (honour yes/now/if found) into a string that gets written into the method
		/// </summary>
		private string GetLockMassMode(HonourLockMass mode)
		{
			// Values outside the three members, for example an integer cast to the enum, throw
			// SerializationException during Serialize.
			switch (mode)
			{
				case HonourLockMass.Off:
					return HonourLockMassOff;
				case HonourLockMass.Best:
					return HonourLockMassBest;
				case HonourLockMass.IfAllPresent:
					return HonourLockMassIfAllPresent;
				default:
					throw new SerializationException("Serializer is not smart enough.");
			}
		}

		/******************************************************************/
		/// <summary>
		/// Converts strings from the old and the new method into mode values
		/// </summary>
		private HonourLockMass FindLockMassMode(string text)
		{
			// Matching is exact and case-sensitive after trimming: " best " maps to Best, while
			// "Best" throws. A null text throws when Trim is called.
			switch (text.Trim())
			{
				case HonourLockMassOff:
					return HonourLockMass.Off;
				case HonourLockMassBest:
					return HonourLockMass.Best;
				case HonourLockMassIfAllPresent:
					return HonourLockMass.IfAllPresent;
				default:
					throw new SerializationException("Unknown HonourLockMass value \"" + text + "\".");
			}
		}

		/// <summary>
		/// Name of the child element inside a tolerance node that selects its MassToleranceMode.
		/// </summary>
		const string XmlMassToleranceMode = "Mode";

		/******************************************************************/
		/// <summary>
		/// A generic reader for <NumberAndUnit> entries in the method
		/// </summary>
		protected INumberWithUnit Retrieve(ISerializationDictionary dict, string key, INumberWithUnit defaultValue, IToolbox toolbox)
		{
			ISerializationObject so;
			// An absent key returns defaultValue, which Deserialize sets to the current property,
			// so the value is kept. A present key must hold the XmlNode wrapped by
			// DeserializePrepare. Otherwise this throws.
			if (dict.TryGetValue(key, out so))
			{
				if (!(so.Value is XmlNode))
					throw new SerializeException("Deserialization of type {0} is not supported.", so.Type.ToString());
				//
				// Note that this node needs to use its own dictionary because of renaming of value nodes as well as mixed data types
				XmlNode node = so.Value as XmlNode; // <node>
				ISerializationDictionary values = toolbox.SerializeToolbox.DeserializeDictionary(node.ChildNodes.Cast<XmlNode>());
				//
				ISerializationAttributes attr;
				MassToleranceMode mode;
				string modeString = values.RetrieveString(XmlMassToleranceMode, out attr);
				// A mode name the mapping does not know throws SerializeException naming the node.
				if (!MassToleranceModeMapping.Instance.FromName(modeString, out mode))
					throw new SerializeException("Mode string \"{0}\" of {1} cannot be mapped to a known mode.", modeString, so.Name);
				//
				decimal value;
				string unitString = mode.Unit;
				// Modes without a DefaultValue read an explicit value from the child element named
				// after the mode plus "_Value". Modes with one take both value and unit from the
				// mode itself.
				if (mode.DefaultValue.HasValue == false)
				{
					// value
					value = values.RetrieveDecimal(mode.Name + "_Value", out attr, null);
					// In this branch the unit attribute is mandatory and non-empty, and it
					// replaces mode.Unit.
					if ((attr.ContainsKey("unit") == false) || string.IsNullOrEmpty(attr["unit"]))
						throw new SerializeException("Unit missing for {0} of {1}.", mode.Name + "_Value", so.Name);
					unitString = attr["unit"];
				}
				else
				{
					// Any stored "_Value" child is ignored here. The mode alone decides the
					// result.
					value = mode.DefaultValue.Value;
				}
				// The toolbox creates the result, so its concrete type can differ from what the
				// constructor and Copy produce.
				return toolbox.CreateNumberWithUnit(value, unitString);
			}
			else
				return defaultValue;
		}

		/******************************************************************/
		public ISerializationDictionary DeserializePrepare(IList<XmlNode> xmlNodes, IToolbox toolbox)
		{
			// ignore trivial ones
			string[] complexNodes = new string[]
			{
				XmlNameLockMassTolerance,
				XmlNameInclusionTolerance,
				XmlNameExclusionTolerance,
				XmlNameNeutralLossTolerance,
				XmlNameMassTagsTolerance,
				XmlNameDynamicExclusionTolerance
			};
			//
			ISerializationDictionary dict = toolbox.SerializeToolbox.DeserializeDictionary(xmlNodes.Where(
				node => (!complexNodes.Contains(node.Name))));

			// prepare the <node> items with multiple items
			foreach (XmlNode node in xmlNodes.Where(node => (complexNodes.Contains(node.Name))))
				if (node.Attributes["unit"] == null)
					dict.Add(node.Name, toolbox.SerializeToolbox.Encapsulate(node.Name, node, null));
			// Tolerance nodes without a unit attribute are wrapped whole under their name for
			// Retrieve. Tolerance nodes that carry a unit attribute go into neither part of the
			// dictionary, so Deserialize finds no key and keeps the current value for them.
			return dict;
		}

		/******************************************************************/
		public void Deserialize(ISerializationDictionary values, IToolbox toolbox)
		{
			// Used only as the out target of the Retrieve calls. Its contents are not read
			// afterwards.
			ISerializationAttributes attr = default(ISerializationAttributes);
			ISerializationObject so;

			// set defaults
			if (IsRelevant(GlobalSettingsElements.HonourLockMasses))
			{
				// The reset to Best means an absent element yields Best rather than the previous
				// value. The other settings below keep their current value when absent.
				HonourLockMasses = HonourLockMass.Best;
                if (values.TryGetValue(XmlNameHonourLockMasses, out so))
				{
					// Two stored forms are accepted: a boolean maps true to Best and false to Off,
					// and a string goes through FindLockMassMode. Any other type throws. Serialize
					// only ever writes the string form.
					if (so.Type == typeof(Boolean))
					{
						HonourLockMasses = (values.RetrieveBool(XmlNameHonourLockMasses, out attr)) ? HonourLockMass.Best : HonourLockMass.Off;
					}
					else if (so.Type == typeof(string))
					{
						HonourLockMasses = FindLockMassMode(so.Value.ToString());
					}
					else
						throw new SerializationException("Unknown type of " + XmlNameHonourLockMasses);
				}
			}

			// A missing element gives null, which becomes 0 cast to the enum, so absence resets
			// this setting instead of keeping it.
			if (IsRelevant(GlobalSettingsElements.LockMassInjection))
				LockMassInjection = (LockMassInjection)(values.OptRetrieveOptInt(XmlNameLockMassInjection, out attr, null) ?? 0);

			// Only ppm, with factor 1, is offered as a unit. The ?? keeps the current value, 10
			// ppm by default, when the element is missing.
			if (IsRelevant(GlobalSettingsElements.MassTolerance))
				m_massTolerance = values.OptRetrieveDecimal(XmlNameMassTolerance, out attr, //
					new List<IUnit>() { toolbox.CreateUnit("ppm", 1, StringComparison.InvariantCultureIgnoreCase) }) ?? m_massTolerance;

			if (IsRelevant(GlobalSettingsElements.ChromPeakWidth))
			{
				// The unit list is built around base s, with the other units added by their factor
				// to seconds.
				IList<IUnit> units = toolbox.CreateUnitList("s");
				units.Add(toolbox.CreateUnit("ms", 0.001m, StringComparison.InvariantCultureIgnoreCase));
				units.Add(toolbox.CreateUnit("min", 60, StringComparison.InvariantCultureIgnoreCase));
				units.Add(toolbox.CreateUnit("h", 3600, StringComparison.InvariantCultureIgnoreCase));
				ChromPeakWidth = values.OptRetrieveDecimal(XmlNameChromPeakWidth, out attr, units) ?? ChromPeakWidth;
			}
			
			//
			if (IsRelevant(GlobalSettingsElements.LockMassesTolerance))
			{
				// Each tolerance passes its current value as the default, so a missing node leaves
				// it untouched. Assigning through the setters rewires change handlers when a new
				// object arrives.
				LockMassTolerance = Retrieve(values, XmlNameLockMassTolerance, LockMassTolerance, toolbox);
			}
			if (IsRelevant(GlobalSettingsElements.InclusionTolerance))
			{
				InclusionTolerance = Retrieve(values, XmlNameInclusionTolerance, InclusionTolerance, toolbox);
			}
			if (IsRelevant(GlobalSettingsElements.ExclusionTolerance))
			{
				ExclusionTolerance = Retrieve(values, XmlNameExclusionTolerance, ExclusionTolerance, toolbox);
			}
			if (IsRelevant(GlobalSettingsElements.NeutralLossTolerance))
			{
				NeutralLossTolerance = Retrieve(values, XmlNameNeutralLossTolerance, NeutralLossTolerance, toolbox);
			}
			if (IsRelevant(GlobalSettingsElements.MassTagsTolerance))
			{
				MassTagsTolerance = Retrieve(values, XmlNameMassTagsTolerance, MassTagsTolerance, toolbox);
			}
			if (IsRelevant(GlobalSettingsElements.DynamicExclusionTolerance))
			{
				DynamicExclusionTolerance = Retrieve(values, XmlNameDynamicExclusionTolerance, DynamicExclusionTolerance, toolbox);
			}
		}

		/******************************************************************/
		public void Serialize(IList<ISerializationObject> list, IToolbox toolbox)
		{
			// Only relevant elements are written. The honour mode is written as its string, never
			// as a boolean.
			if (IsRelevant(GlobalSettingsElements.HonourLockMasses))
			{
				list.Add(toolbox.SerializeToolbox.Encapsulate(XmlNameHonourLockMasses,
					GetLockMassMode(HonourLockMasses), null));
			}
			//
			if (IsRelevant(GlobalSettingsElements.LockMassInjection))
				list.Add(toolbox.SerializeToolbox.Encapsulate(XmlNameLockMassInjection, (int)LockMassInjection, null));

			//
			if (IsRelevant(GlobalSettingsElements.MassTolerance))
			{
				// Mass tolerance is always tagged ppm and peak width s, the same base units
				// Deserialize uses for them.
				list.Add(toolbox.SerializeToolbox.Encapsulate(XmlNameMassTolerance, m_massTolerance, //
					toolbox.SerializeToolbox.Unit("ppm")));
			}
			//
			if (IsRelevant(GlobalSettingsElements.ChromPeakWidth))
			{
				list.Add(toolbox.SerializeToolbox.Encapsulate(XmlNameChromPeakWidth, ChromPeakWidth, //
					toolbox.SerializeToolbox.Unit("s")));
			}
			//
			if (IsRelevant(GlobalSettingsElements.LockMassesTolerance))
			{
				// Each tolerance object is handed whole to MassTolerancesSerializationObject under
				// the same XML name that DeserializePrepare and Retrieve look for.
				list.Add(new MassTolerancesSerializationObject(XmlNameLockMassTolerance, LockMassTolerance, toolbox));
			}
			//
			if (IsRelevant(GlobalSettingsElements.InclusionTolerance))
			{
				list.Add(new MassTolerancesSerializationObject(XmlNameInclusionTolerance, InclusionTolerance, toolbox));
			}
			//
			if (IsRelevant(GlobalSettingsElements.ExclusionTolerance))
			{
				list.Add(new MassTolerancesSerializationObject(XmlNameExclusionTolerance, ExclusionTolerance, toolbox));
			}
			//
			if (IsRelevant(GlobalSettingsElements.NeutralLossTolerance))
			{
				list.Add(new MassTolerancesSerializationObject(XmlNameNeutralLossTolerance, NeutralLossTolerance, toolbox));
			}
			//
			if (IsRelevant(GlobalSettingsElements.MassTagsTolerance))
			{
				list.Add(new MassTolerancesSerializationObject(XmlNameMassTagsTolerance, MassTagsTolerance, toolbox));
			}
			//
			if (IsRelevant(GlobalSettingsElements.DynamicExclusionTolerance))
			{
				list.Add(new MassTolerancesSerializationObject(XmlNameDynamicExclusionTolerance, DynamicExclusionTolerance, toolbox));
			}
		}

		/******************************************************************/
		public void GetModifications(GlobalSettings backup, IList<Cfr21Entry> items, SummaryHelper summaryHelper, GlobalSettingsView view)
		{
			// The honour lock masses part
			if (IsRelevant(GlobalSettingsElements.HonourLockMasses) && //
				HonourLockMasses != backup.HonourLockMasses)
			{
				// Entries carry the new value before the backup value, the same order Compare
				// uses.
				items.Add(new Cfr21Entry(Cfr21Entry.CauseEdited, "Method.Global Settings.use lock masses", //
					HonourLockMasses.ToString(), backup.HonourLockMasses.ToString()));
			}
			//
			if (IsRelevant(GlobalSettingsElements.LockMassInjection))
			{
				// When lock masses are Off on a side, that side's injection counts as Off. If both
				// sides are Off but their injection values differ, both collapse to Off and no
				// entry is logged.
				LockMassInjection current = (HonourLockMasses == HonourLockMass.Off) ? LockMassInjection.Off : LockMassInjection;
				LockMassInjection previous = (backup.HonourLockMasses == HonourLockMass.Off) ? LockMassInjection.Off : backup.LockMassInjection;
				if (current != previous)
					Compare("Method.Global Settings", items, current, previous, view.GetType(), "LockMassInjection", summaryHelper);
			}
			//
			if (IsRelevant(GlobalSettingsElements.ChromPeakWidth) && ChromPeakWidth != backup.ChromPeakWidth)
			{
				// Compared as decimals. The logged texts use ToString with the current culture.
				items.Add(new Cfr21Entry(Cfr21Entry.CauseEdited, "Method.Global Settings.chrom peak width", //
					ChromPeakWidth.ToString(), backup.ChromPeakWidth.ToString()));
			}
			//
			if (IsRelevant(GlobalSettingsElements.LockMassesTolerance))
			{
				// Tolerances use the presenter-aware Compare overload, which returns early when
				// the values are equal. The current values must be non-null, because Compare calls
				// Equals on them.
				Compare("Method.Tolerances", items, LockMassTolerance, backup.LockMassTolerance, //
					view.LockMassTolerance, view.GetType(), "LockMassTolerance", summaryHelper);
			}
			//
			if (IsRelevant(GlobalSettingsElements.InclusionTolerance))
			{
				Compare("Method.Tolerances", items, InclusionTolerance, backup.InclusionTolerance, //
					view.InclusionTolerance, view.GetType(), "InclusionTolerance", summaryHelper);
			}
			//
			if (IsRelevant(GlobalSettingsElements.ExclusionTolerance))
			{
				Compare("Method.Tolerances", items, ExclusionTolerance, backup.ExclusionTolerance, //
					view.ExclusionTolerance, view.GetType(), "ExclusionTolerance", summaryHelper);
			}
			//
			if (IsRelevant(GlobalSettingsElements.NeutralLossTolerance))
			{
				Compare("Method.Tolerances", items, NeutralLossTolerance, backup.NeutralLossTolerance, //
					view.NeutralLossTolerance, view.GetType(), "NeutralLossTolerance", summaryHelper);
			}
			//
			if (IsRelevant(GlobalSettingsElements.MassTagsTolerance))
			{
				Compare("Method.Tolerances", items, MassTagsTolerance, backup.MassTagsTolerance, //
					view.MassTagsTolerance, view.GetType(), "MassTagsTolerance", summaryHelper);
			}
			//
			if (IsRelevant(GlobalSettingsElements.DynamicExclusionTolerance))
			{
				Compare("Method.Tolerances", items, DynamicExclusionTolerance, backup.DynamicExclusionTolerance, //
					view.DynamicExclusionTolerance, view.GetType(), "DynamicExclusionTolerance", summaryHelper);
			}
		}

		/******************************************************************/
		private void Compare(string category, IList<Cfr21Entry> items, INumberWithUnit current, INumberWithUnit previous, //
			IUiNumberWithUnit presenter, Type view, string propertyName, SummaryHelper summaryHelper)
		{
			// Both GetCfr21Text calls write the label into current2. The label from the second
			// call, made for the previous value, is the one appended to category.
			if (current.Equals(previous))
				return;

			string current2;
			string currentValue = summaryHelper.GetCfr21Text(current, presenter, view, propertyName, out current2);
			string previousValue = summaryHelper.GetCfr21Text(previous, presenter, view, propertyName, out current2);

			items.Add(new Cfr21Entry(Cfr21Entry.CauseEdited, category + "." + current2, //
				currentValue, previousValue));
		}

		/******************************************************************/
		private void Compare(string category, IList<Cfr21Entry> items, object current, object previous, Type view, string propertyName, SummaryHelper summaryHelper)
		{
			// Overload for plain values such as the injection enum. Boxed enums compare by value
			// through Equals.
			if (current.Equals(previous))
				return;
			string current2;
			string currentValue = summaryHelper.GetCfr21Text(current, view, propertyName, out current2);
			string previousValue = summaryHelper.GetCfr21Text(previous, view,  propertyName, out current2);
			//
			items.Add(new Cfr21Entry(Cfr21Entry.CauseEdited, category + "." + current2, //
				currentValue, previousValue));
		}

		/******************************************************************/
		/// <summary>
		/// Method is used for RTF export, Tabular export and Chromeleon XML export alike.
		///
		/// When used for Chromeleon export, SummarizeContainer has to be used by the caller.
		/// 
		/// Parameters are
		///  - PreGlobalSettings
		///  - StartGlobalSettings Required to get some part noted before something is added to the Global Settings
		///  - EndGlobalSettings
		///  - PreTime
		///  - StartTime Required to get some part noted before something is added to the Time container
		///  - EndTime
		///  - PreTolerances
		///  - StartTolerances Required to get some part noted before something is added to the Tolerances container
		///  - EndTolerances
		///  - BeforeEnd
		/// callback   Is an Action that receives the SummaryHelper instance before any of the calls happens. Use this
		///            callback to emit some code into the output (RTF, XML, tabular)
		/// </summary>
		public void Summarize(StringBuilder builder, CultureInfo culture, SummaryMode summaryMode, int indentionLevel, IToolbox toolbox, //
			GlobalSettingsView view, Action<SummaryHelper, int, Position> callback)
		{
			// get some translated values
			string honourLockMassMode = "?";
			// Maps to the same strings as GetLockMassMode, but an unknown value leaves "?" instead
			// of throwing, so summarizing does not fail on it.
			switch (HonourLockMasses)
			{
				case HonourLockMass.Off:
					honourLockMassMode = HonourLockMassOff;
					break;
				case HonourLockMass.Best:
					honourLockMassMode = HonourLockMassBest;
					break;
				case HonourLockMass.IfAllPresent:
					honourLockMassMode = HonourLockMassIfAllPresent;
					break;
			}

			// find the duration
			decimal? duration = null;
			// Duration comes from the method's ISegment child found by FindChild. Without one,
			// both output branches leave out the Time section and its Start and End hooks.
			ISegment segment = toolbox.GetMethod().FindChild<ISegment>();
			if (segment != null)
				duration = segment.Duration;

			// output
			if (summaryMode == SummaryMode.RTF)
			{
				// The RTF branch builds its helper without the builder. The summary texts it
				// returns are appended here line by line.
				SummaryHelper helper = new SummaryHelper(culture, toolbox);
				builder.AppendLine(@"{\b\ul Overall method settings}");
				builder.AppendLine();
				builder.AppendLine(@"\T 1l\t r\t l");
				// Hook order in both branches: Pre before a section heading, Start right after the
				// heading, End after its items. Pre and BeforeEnd get level plus one, and hooks
				// inside a section get plus two.
				callback(helper, indentionLevel+1, Position.PreGlobalSettings);

				builder.AppendLine(@"{\b Global Settings}\t\f\t\f");
				callback(helper, indentionLevel + 2, Position.StartGlobalSettings);
				if (IsRelevant(GlobalSettingsElements.HonourLockMasses))
				{
					builder.AppendLine("Use lock masses\t" + honourLockMassMode + "\t");
					if (IsRelevant(GlobalSettingsElements.LockMassInjection))
					{
						// The RTF branch picks the editable or read-only view property from this
						// instance's HonourLockMasses, while the other branch checks
						// view.LockMasses.
						if (HonourLockMasses != HonourLockMass.Off)
							builder.AppendLine(helper.GetSummaryText(view.LockMassInjection, view.GetType(), "LockMassInjection"));
						else
							builder.AppendLine(helper.GetSummaryText(view.LockMassInjectionReadOnly, view.GetType(), "LockMassInjectionReadOnly"));
					}
				}
				if (IsRelevant(GlobalSettingsElements.ChromPeakWidth))
				{
					builder.AppendLine(helper.GetSummaryText(ChromPeakWidth, typeof(GlobalSettingsView), "ChromPeakWidth"));
				}
				callback(helper, indentionLevel + 2, Position.EndGlobalSettings);

				callback(helper, indentionLevel + 1, Position.PreTime);
				if (duration != null)
				{
					builder.AppendLine(@"{\b Time}\t\f\t\f");
					callback(helper, indentionLevel + 2, Position.StartTime);
					// Formatted with two decimals in the given culture and labelled min. For
					// example, 30 prints as "30.00" in an English culture.
					builder.AppendLine("Method duration\t" + duration.Value.ToString("F2", culture) + "\tmin");
					callback(helper, indentionLevel + 2, Position.EndTime);
				}

				callback(helper, indentionLevel + 1, Position.PreTolerances);
				// The tolerance heading and its Start and End hooks appear only when at least one
				// of the six tolerance flags is relevant.
				if (IsRelevant(GlobalSettingsElements.LockMassesTolerance | //
					GlobalSettingsElements.InclusionTolerance | //
					GlobalSettingsElements.ExclusionTolerance | //
					GlobalSettingsElements.NeutralLossTolerance | //
					GlobalSettingsElements.MassTagsTolerance | //
					GlobalSettingsElements.DynamicExclusionTolerance))
				{
					builder.AppendLine("{\\b Customized Tolerances (+/-)}\t\f\t\f");
					callback(helper, indentionLevel + 2, Position.StartTolerances);
					if (IsRelevant(GlobalSettingsElements.LockMassesTolerance))
					{
						builder.AppendLine(helper.GetSummaryText(view.LockMassTolerance, view.GetType(), "LockMassTolerance"));
					}
					if (IsRelevant(GlobalSettingsElements.InclusionTolerance))
					{
						builder.AppendLine(helper.GetSummaryText(view.InclusionTolerance, view.GetType(), "InclusionTolerance"));
					}
					if (IsRelevant(GlobalSettingsElements.ExclusionTolerance))
					{
						builder.AppendLine(helper.GetSummaryText(view.ExclusionTolerance, view.GetType(), "ExclusionTolerance"));
					}
					if (IsRelevant(GlobalSettingsElements.NeutralLossTolerance))
					{
						builder.AppendLine(helper.GetSummaryText(view.NeutralLossTolerance, view.GetType(), "NeutralLossTolerance"));
					}
					if (IsRelevant(GlobalSettingsElements.MassTagsTolerance))
					{
						builder.AppendLine(helper.GetSummaryText(view.MassTagsTolerance, view.GetType(), "MassTagsTolerance"));
					}
					if (IsRelevant(GlobalSettingsElements.DynamicExclusionTolerance))
					{
						builder.AppendLine(helper.GetSummaryText(view.DynamicExclusionTolerance, view.GetType(), "DynamicExclusionTolerance"));
					}
					callback(helper, indentionLevel + 2, Position.EndTolerances);
				}
				callback(helper, indentionLevel + 1, Position.BeforeEnd);
				// Blank lines close the section before any text the caller appends next.
				builder.AppendLine();
				builder.AppendLine();
				builder.AppendLine();
			}
			else
			{
				// This helper receives the builder, so its Emit calls write into the same output
				// as the toolbox calls here.
				SummaryHelper helper = new SummaryHelper(culture, toolbox, builder);

				// Each using scope closes its object when the block ends, so callbacks and
				// properties written inside a block land inside that object, nested in the order
				// shown.
				using (toolbox.Chromeleon.Object(culture, builder, "OverallSettings", "Overall method settings", indentionLevel))
				{
					callback(helper, indentionLevel + 1, Position.PreGlobalSettings);

					using (toolbox.Chromeleon.Object(culture, builder, "GlobalSettings", "Global Settings", indentionLevel + 1))
					{
						callback(helper, indentionLevel + 2, Position.StartGlobalSettings);
						if (IsRelevant(GlobalSettingsElements.HonourLockMasses))
						{
							toolbox.Chromeleon.Property(culture, builder, "Use lock masses", honourLockMassMode, null, //
								"Use lock masses at all? The lock mass tables needs to be filled for that.", "LockMassUsage", null, indentionLevel + 2);
							if (IsRelevant(GlobalSettingsElements.LockMassInjection))
							{
								// Both choices are written under the property name
								// LockMassInjection, so the output name is the same whether the
								// read-only or editable form is used.
								if (view.LockMasses == HonourLockMass.Off)
									helper.EmitChromeleonComponents(view.LockMassInjectionReadOnly, view.GetType(), "LockMassInjection", indentionLevel + 2);
								else
									helper.EmitChromeleonComponents(view.LockMassInjection, view.GetType(), "LockMassInjection", indentionLevel + 2);
							}
						}
						if (IsRelevant(GlobalSettingsElements.ChromPeakWidth))
						{
							helper.EmitChromeleonComponents(ChromPeakWidth, typeof(GlobalSettingsView), "ChromPeakWidth", indentionLevel + 2);
						}
						callback(helper, indentionLevel + 2, Position.EndGlobalSettings);
					}
					callback(helper, indentionLevel + 1, Position.PreTime);
					// The Time object is only opened when a segment duration was found.
					if (duration != null)
					{
						using (toolbox.Chromeleon.Object(culture, builder, "OverallTime", "Time", indentionLevel+1))
						{
							callback(helper, indentionLevel + 2, Position.StartTime);
							toolbox.Chromeleon.Property(culture, builder, "Method duration", duration.Value, //
								"min", "Method duration after which all experiments will be stopped", "OverallTime", null, indentionLevel + 2);
							callback(helper, indentionLevel + 2, Position.EndTime);
						}
					}
					callback(helper, indentionLevel + 1, Position.PreTolerances);
					// This object is opened regardless of which tolerances are relevant, so it can
					// end up with no tolerance entries, unlike the guarded RTF heading.
					using (toolbox.Chromeleon.Object(culture, builder, "Tolerances", "Customized Tolerances (+/-)", indentionLevel + 1))
					{
						callback(helper, indentionLevel + 2, Position.StartTolerances);
						if (IsRelevant(GlobalSettingsElements.LockMassesTolerance))
						{
							helper.EmitChromeleonComponents(view.LockMassTolerance, view.GetType(), "LockMassTolerance", indentionLevel + 2);
						}
						if (IsRelevant(GlobalSettingsElements.InclusionTolerance))
						{
							helper.EmitChromeleonComponents(view.InclusionTolerance, view.GetType(), "InclusionTolerance", indentionLevel + 2);
						}
						if (IsRelevant(GlobalSettingsElements.ExclusionTolerance))
						{
							helper.EmitChromeleonComponents(view.ExclusionTolerance, view.GetType(), "ExclusionTolerance", indentionLevel + 2);
						}
						if (IsRelevant(GlobalSettingsElements.NeutralLossTolerance))
						{
							helper.EmitChromeleonComponents(view.NeutralLossTolerance, view.GetType(), "NeutralLossTolerance", indentionLevel + 2);
						}
						if (IsRelevant(GlobalSettingsElements.MassTagsTolerance))
						{
							helper.EmitChromeleonComponents(view.MassTagsTolerance, view.GetType(), "MassTagsTolerance", indentionLevel + 2);
						}
						if (IsRelevant(GlobalSettingsElements.DynamicExclusionTolerance))
						{
							helper.EmitChromeleonComponents(view.DynamicExclusionTolerance, view.GetType(), "DynamicExclusionTolerance", indentionLevel + 2);
						}
						callback(helper, indentionLevel + 2, Position.EndTolerances);
					}
					// BeforeEnd fires inside the overall object, after the tolerances object has
					// closed.
					callback(helper, indentionLevel + 1, Position.BeforeEnd);
				}
			}
		}

		/******************************************************************/
		public enum Position
		{
			/// <summary>
			/// Listed in the order Summarize raises them. The Time hooks fire only when a duration
			/// exists, and in RTF output the tolerance Start and End hooks fire only when a
			/// tolerance is relevant.
			/// </summary>
			PreGlobalSettings,
			StartGlobalSettings,
			EndGlobalSettings,
			PreTime,
			StartTime,
			EndTime,
			PreTolerances,
			StartTolerances,
			EndTolerances,
			BeforeEnd
		}

		/******************************************************************/
		public void Summarize(StringBuilder builder, CultureInfo culture, SummaryMode summaryMode, int indentionLevel, IToolbox toolbox, GlobalSettingsView view)
		{
			// Passes a callback that does nothing, so the output holds only this class's own
			// sections.
			Summarize(builder, culture, summaryMode, indentionLevel, toolbox, view, (helper, level, position) => {});
		}
	}
}
