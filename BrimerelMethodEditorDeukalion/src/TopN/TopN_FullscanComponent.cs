/*
 * Versioned full-scan TopN parent and component actions. The legacy classes read older XML layouts
 * ("TopN.2", "TopNComponent.2") and then hand back current-type objects in their place. During
 * that read, stored HCD energies are re-wrapped as NCE-typed CollisionEnergies.
 * TopN_FullscanComponent's copy constructor does the conversion for components: it copies the
 * legacy object, keeps its Guid and disposes it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Brimerel.MethodEditor.Deukalion;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Deukalion.TopN
{
	internal class TopN_FullscanComponent : TopN_Fullscan
	{
		protected override string XmlName => "TopNComponent.4";

		protected override bool InheritParentsMasterId => true;

		public override PrometheusElements Check => PrometheusElements.None;

		public override string PublicName => "Full MS / dd-MS² (TopN) component";

		internal TopN_FullscanComponent(IToolbox toolbox, InstrumentValues instrumentValues)
			: base(toolbox, instrumentValues)
		{
		}

		/// <summary>
		/// Converts an object of a derived class into this exact type. A same-type source is
		/// rejected. After the copy and Guid transfer, the source is disposed, so callers must only
		/// use the new object.
		/// </summary>
		internal TopN_FullscanComponent(TopN_FullscanComponent source)
			: this(source.Toolbox, source.InstrumentValues)
		{
			if (source.GetType() == GetType())
			{
				throw new ArgumentException("Parameter must be of a derived class type.", "source");
			}
			source.CopyTo(this);
			base.Guid = source.Guid;
			source.Dispose();
		}

		protected override PrometheusAction CreateNewInstance()
		{
			return new TopN_FullscanComponent(base.Toolbox, base.InstrumentValues);
		}

		public override bool AcceptsInCompound(IAction orphan)
		{
			return false;
		}

		/// <summary>
		/// Only parents that are TopN_Fullscan but not components are accepted. For example,
		/// TopN_Fullscan2 qualifies through TopN_Fullscan3, while TopN_FullscanComponent3 is
		/// refused, so components never nest.
		/// </summary>
		public override bool CanLinkTo(IAction parentCandidate)
		{
			if (parentCandidate == null)
			{
				return false;
			}
			if (parentCandidate is TopN_Fullscan && !(parentCandidate is TopN_FullscanComponent))
			{
				return true;
			}
			return false;
		}
	}
	internal class TopN_Fullscan2 : TopN_Fullscan3
	{
		protected override string XmlName => "TopN.2";

		internal TopN_Fullscan2(IToolbox toolbox, InstrumentValues instrumentValues)
			: base(toolbox, instrumentValues)
		{
		}

		/// <summary>
		/// The legacy parent creates legacy components, so child nodes are read with the matching
		/// old layout.
		/// </summary>
		protected override TopN_FullscanComponent CreateComponent()
		{
			return new TopN_FullscanComponent2(base.Toolbox, base.InstrumentValues);
		}

		/// <summary>
		/// Reads the node with this legacy layout and completes deserialization. It then passes
		/// itself to a TopN_Fullscan constructor and returns that object instead of itself.
		/// </summary>
		public override INode Deserialize(XmlNode node)
		{
			base.Deserialize(node);
			FinishDeserialization();
			return new TopN_Fullscan(this);
		}

		protected override void DeserializeValues(ISerializationDictionary values)
		{
			base.DeserializeValues(values);
			// A null value stays null; any other value becomes an NCE-typed CollisionEnergies
			// built from its decimals.
			if (HcdEnergies != null)
			{
				HcdEnergies = new CollisionEnergies((IEnumerable<decimal>)HcdEnergies, CollisionEnergies.EnergyType.Nce);
			}
		}

		protected override PrometheusAction CreateNewInstance()
		{
			return new TopN_Fullscan2(base.Toolbox, base.InstrumentValues);
		}
	}
	internal class TopN_Fullscan3 : TopN_Fullscan
	{
		protected override string XmlName => "TopN.3";

		internal TopN_Fullscan3(IToolbox toolbox, InstrumentValues instrumentValues)
			: base(toolbox, instrumentValues)
		{
		}
	}
	internal class TopN_FullscanComponent3 : TopN_FullscanComponent
	{
		protected override string XmlName => "TopNComponent.3";

		internal TopN_FullscanComponent3(IToolbox toolbox, InstrumentValues instrumentValues)
			: base(toolbox, instrumentValues)
		{
		}
	}
	internal class TopN_FullscanComponent2 : TopN_FullscanComponent3
	{
		protected override string XmlName => "TopNComponent.2";

		internal TopN_FullscanComponent2(IToolbox toolbox, InstrumentValues instrumentValues)
			: base(toolbox, instrumentValues)
		{
		}

		/// <summary>
		/// Same pattern as the legacy parent: the copy constructor above disposes this object and
		/// returns the current component type.
		/// </summary>
		public override INode Deserialize(XmlNode node)
		{
			base.Deserialize(node);
			FinishDeserialization();
			return new TopN_FullscanComponent(this);
		}

		protected override void DeserializeValues(ISerializationDictionary values)
		{
			base.DeserializeValues(values);
			if (HcdEnergies != null)
			{
				HcdEnergies = new CollisionEnergies((IEnumerable<decimal>)HcdEnergies, CollisionEnergies.EnergyType.Nce);
			}
		}

		protected override PrometheusAction CreateNewInstance()
		{
			return new TopN_FullscanComponent2(base.Toolbox, base.InstrumentValues);
		}
	}
}
