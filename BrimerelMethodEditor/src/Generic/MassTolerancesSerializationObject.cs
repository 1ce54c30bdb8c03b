using System;
using System.Collections.Generic;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using System.Runtime.Serialization;
using System.Xml;

namespace Brimerel.MethodEditor.Generic
{
	/// <summary>
	/// Implements a serializable mass tolerance as a specialized form of <see cref="ISerializationObject"/>.
	/// </summary>
	/// <seealso cref="Brimerel.MethodEditor.Link.Toolbox.Serialization.ISerializationObject" />
	class MassTolerancesSerializationObject : ISerializationObject
	{
		/// <summary>
		/// The toolbox is stored before Attributes is assigned because the Attributes setter uses
		/// it to create the empty attribute set.
		/// </summary>
		private IToolbox m_toolbox;

		private INumberWithUnit m_value;

		private ISerializationAttributes m_attributes;

		/// <summary>
		/// Initializes a new instance of the <see cref="MassTolerancesSerializationObject"/> class.
		/// </summary>
		/// <param name="name">The name that will be given to serialization.</param>
		/// <param name="value">The value.</param>
		/// <param name="toolbox">The toolbox.</param>
		public MassTolerancesSerializationObject(string name, INumberWithUnit value, IToolbox toolbox)
		{
			m_toolbox = toolbox;
			m_value = value;
			Name = name;
			// Throws NullReferenceException if value or toolbox is null; both are required.
			this.Attributes = toolbox.SerializeToolbox.Unit(m_value.Unit);
		}

		#region ISerializationObject Members
		/// <summary>
		/// Gets or sets the attributes that are associated with the object.
		/// </summary>
		/// <value></value>
		public ISerializationAttributes Attributes
		{
			get { return m_attributes; }
			private set
			{
				// Always replaces the set with a fresh one and copies entries across, so later
				// changes to the caller's collection do not reach this object. A null value leaves
				// an empty set rather than null.
				m_attributes = m_toolbox.SerializeToolbox.CreateEmptyAttributes();

				if (value != null)
				{
					foreach (KeyValuePair<string, string> keyValuePair in value)
					{
						m_attributes[keyValuePair.Key] = keyValuePair.Value;
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the name of the object
		/// </summary>
		/// <value></value>
		public string Name { get; private set; }

		/// <summary>
		/// Gets a value indicating whether this instance is present.
		/// </summary>
		/// <value></value>
		public bool Present { get { return true; } }

		/// <summary>
		/// Serializes the contents of this object to the specified parent <see cref="XmlNode"/>, including all attributes.
		/// </summary>
		/// <param name="parent"></param>
		public void Serialize(XmlNode parent)
		{
			MassToleranceMode mode;
			// Fails fast for a unit with no known mode, since writing a mode-less tolerance would
			// produce XML that cannot say which tolerance applies.
			if (!MassToleranceModeMapping.Instance.FromUnit(m_value.Unit, out mode))
				throw new SerializationException(String.Format("Unit \"{0}\" cannot mapped to a known mode", m_value.Unit));

			var children = new List<ISerializationObject>();
			// Mode is written first, and the "<mode>_Value" element (when present) second, so the
			// child order is Mode then value.
			children.Add(m_toolbox.SerializeToolbox.Encapsulate("Mode", mode.Name, null));
			// The "wellknown" modes have their values implied.
			if (mode.DefaultValue == null)
				children.Add(m_toolbox.SerializeToolbox.Encapsulate(mode.Name + "_Value",
					m_value.Number, m_toolbox.SerializeToolbox.Unit(m_value.Unit)));

			// Create the node for the mass tolerance:
			var document = parent.OwnerDocument ?? (parent as XmlDocument);
			var node = document.CreateElement(Name);
			// Copy all attributes from the wrapper
			// Attribute names are transparent and thus we do not need to map them:
			foreach (var keyValuePair in m_toolbox.SerializeToolbox.Encapsulate(Name, m_value, null).Attributes)
			{
				XmlAttribute dest = document.CreateAttribute(keyValuePair.Key);
				dest.Value = keyValuePair.Value;
				node.Attributes.Append(dest);
			}

			// Serialize the children into the node:
			m_toolbox.SerializeToolbox.Serialize(node, children);

			// Append the node itself:
			parent.AppendChild(node);
		}

		/// <summary>
		/// Gets the value formatted as a string.
		/// </summary>
		/// <value></value>
		public string Text
		{
			get { return m_value.ToString(); }
			// Setting the text is not supported; the value is fixed at construction.
			set { throw new NotSupportedException(); }
		}

		/// <summary>
		/// Gets the type of the object's value.
		/// </summary>
		/// <value></value>
		public Type Type { get { return m_value.GetType(); } }

		/// <summary>
		/// Gets the name of the type of the object's value.
		/// </summary>
		/// <value></value>
		public string TypeCode { get { return Type.ToString(); } }

		/// <summary>
		/// Gets the value of the object.
		/// </summary>
		/// <value></value>
		public object Value { get { return m_value; } }
		#endregion
	}
}
