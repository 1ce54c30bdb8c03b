/*
 * Exposes one tune-file switch of a TunefilesView to the property grid, identified by its position
 * in the view's Switches list. At and Filename read and write that switch's time and tunefile
 * reference. The attributes on At bound it through Minimum and Maximum. GetPropertyUIValueItems
 * puts a red marker on Filename when the view reports an error for this index. The node and
 * UI-service members present the object as a leaf with no children and ignore handler
 * registration.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Collections.Generic;
using Brimerel.MethodEditor.Framework.PropertyGrids;
using Brimerel.MethodEditor.Framework;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Framework.Implementation.Nodes;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link;

namespace Brimerel.MethodEditor.Framework.RetractableControls.Tunefiles
{
	internal class TunefileProperty : IParentNode, IPropertyLinkHelper, IPropertyValueUIService
	{
		IPropertyLinkHelper m_parent;
		TunefilesView m_view;
		/// <summary>
		/// Position in m_view.Switches; every accessor looks up the view's list by this index, so
		/// the object is tied to a slot rather than to a particular switch instance.
		/// </summary>
		int m_index;

		internal TunefileProperty(TunefilesView view, int index)
		{
			m_view = view;
			m_index = index;
		}

		[Browsable(false)]
		public int Index
		{
			get { return m_index; }
		}

		[Browsable(false)]
		internal String AtHelp
		{
			get { return String.Format("Select the switching point in minutes. \nRange {0}-{1}", Minimum, Maximum); }
		}

		[
		Browsable(true),
		Category("General"),
		DisplayName("At"),
		IndirectDescription("AtHelp"),
		NumericCheck("Minimum", "Maximum", 2),
		Lend(typeof(TunefilesProperty))
		]
		public Decimal At
		{
			get
			{
				// An index past the end of the list reads as 0 instead of throwing, and the setter
				// ignores writes in that case.
				if (m_index < m_view.Switches.Count)
					return m_view.Switches[m_index].SwitchingTime;
				return 0.0m;
			}
			set
			{
				if (m_index < m_view.Switches.Count)
				{
					m_view.Switches[m_index].SwitchingTime = value;
					// Redraws the view and notifies listeners of the new time, but only when a
					// switch was actually written.
					m_view.Invalidate();
					m_view.FireContentChanged();
				}
			}
		}

		internal ITuneInformationReference GetReference(String filename)
		{
			return m_view.GetReference(filename);
		}

		[
		Browsable(true),
		Category("General"),
		DisplayName("New Tunefile"),
		Description("The new set of tune values assumed at the given point in time."),
		Lend(typeof(TunefilesProperty)),
		Editor(typeof(TunefileNameEditor), typeof(UITypeEditor))
		]
		public String Filename
		{
			get
			{
				if (m_index < m_view.Switches.Count)
				{
					var tunefileData = m_view.Switches[m_index];
					if (tunefileData != null)
					{
						var reference = tunefileData.Reference;
						if (reference != null)
							return reference.Filename != null ? reference.Filename : "";
					}
				}
				return "";
			}
			set
			{
				// Null and whitespace-only text both become null, so blank input clears the
				// reference; for example, "  a.tune " is looked up as "a.tune".
				var name = (value == null ? "" : value).Trim();
				if (name == "")
					name = null;
				var other = GetReference(name);
				// The reference is reassigned only when the resolved one differs according to
				// TunefileData.SameReferences.
				if (!TunefileData.SameReferences(other, m_view.Switches[m_index].Reference))
					m_view.Switches[m_index].Reference = other;
			}
		}

		[Browsable(false)]
		private Decimal Minimum
		{
			get
			{
				if (m_index < m_view.Switches.Count)
				{
					// Switch times are kept strictly increasing with a 0.01 gap: the first switch
					// must be at least 0.01, and after a switch at 2.50 the next may not go below
					// 2.51.
					if (m_index == 0)
						return 0.01m;
					return m_view.Switches[m_index - 1].SwitchingTime + 0.01m;
				}
				return 0.0m;
			}
		}

		[Browsable(false)]
		private Decimal Maximum
		{
			get
			{
				if (m_index < m_view.Switches.Count)
				{
					// The last switch must stay 0.01 before the view's range end; any other switch
					// must stay 0.01 before the next one, so a following switch at 4.00 gives a
					// maximum of 3.99.
					if (m_index == m_view.Switches.Count - 1)
						return m_view.Range.End - 0.01m;
					return m_view.Switches[m_index + 1].SwitchingTime - 0.01m;
				}
				return 0.0m;
			}
		}

		[Browsable(false)]
		public object Node
		{
			get { return this; }
		}

		[Browsable(false)]
		public IList<IPropertyLinkHelper> Children
		{
			// Returns a new empty list on every call, so anything added to it is lost.
			get { return new List<IPropertyLinkHelper>(); }
		}

		[Browsable(false)]
		public IPropertyLinkHelper Parent
		{
			get { return m_parent; }
			set { m_parent = value; }
		}

		[Browsable(false)]
		public IParentNode PropertyContent
		{
			get { return this; }
		}

		public void AddPropertyValueUIHandler(PropertyValueUIHandler newHandler)
		{
			/* do nothing */
		}

		public PropertyValueUIItem[] GetPropertyUIValueItems(ITypeDescriptorContext context, PropertyDescriptor propDesc)
		{
			if(propDesc is StandardPropertyDescriptor)
			{
				// Only the Filename property can get a marker; every other descriptor falls
				// through to an empty array.
				if (((StandardPropertyDescriptor)propDesc).Info != null && ((StandardPropertyDescriptor)propDesc).Info.Name == "Filename")
				{
					if(Filename == null)
					{
						PropertyValueUIItem[] infos = new PropertyValueUIItem[1];
						infos[0] = new PropertyValueUIItem(TunefilesProperty.RedButton, new PropertyValueUIItemInvokeHandler(RedButtonHandler), "missing tunefile name");
						return infos;
					}
					Cfr21Entry.Type type;
					// The view supplies error text for this switch index; an empty string means no
					// problem, so no marker is shown.
					String description = m_view.GetErrorDescription(m_index, out type);
					if(description != "")
					{
						PropertyValueUIItem[] infos = new PropertyValueUIItem[1];
						infos[0] = new PropertyValueUIItem(TunefilesProperty.RedButton, new PropertyValueUIItemInvokeHandler(RedButtonHandler), description);
						return infos;
					}
                                }
			}
			return new PropertyValueUIItem[0];
		}

		void RedButtonHandler(ITypeDescriptorContext context, PropertyDescriptor descriptor, PropertyValueUIItem invokedItem)
		{
		}

		public void NotifyPropertyValueUIItemsChanged()
		{
			/* do nothing */
		}

		public event EventHandler PropertyUIValueItemsChanged
		{
			// Subscribing throws NotSupportedException, so callers must not attach a handler;
			// removing one is accepted and does nothing.
			add { throw new NotSupportedException(); }
			remove { /* do nothing */ }
		}

		public void RemovePropertyValueUIHandler(PropertyValueUIHandler newHandler)
		{
			/* do nothing */
		}
	}
}
