using System;

namespace Brimerel.MethodEditor.Framework.Implementation.Nodes
{
	internal class TunefilesData : Brimerel.MethodEditor.Link.Data.ITunefilesData, Brimerel.MethodEditor.Link.Data.IChanged, System.IDisposable, Brimerel.MethodEditor.Link.Data.ICopyTo<TunefilesData>
	{
		#region fields
		// m_delayedChanged
		// True means that the delay count has become 0
		// but the change event has not been triggered yet.
		bool m_delayedChanged = false;
		// We need to count the number of delay calls from DataProvider.SuspendOnChanged
		// because it is possible that the delayed update is asked twice
		// and the second resume should not trigger the change event.
		int m_delayCount = 0;
		#endregion
		#region fields
		Brimerel.MethodEditor.Link.Toolbox.ISignallingList<Brimerel.MethodEditor.Link.Data.ITunefileData> m_items = new SignallingList<Brimerel.MethodEditor.Link.Data.ITunefileData>();
		System.Guid m_guid = System.Guid.NewGuid();
		#endregion
		#region constructors
		internal TunefilesData()
		{
			// The default entry is added before the handler is attached, so construction raises no
			// Changed.
			this.m_items.Add(new TunefileData());
			this.Switches.Changed += new Link.Toolbox.SignallingListEventHandler<Link.Data.ITunefileData>(this.Switches_Changed);
		}
		~TunefilesData()
		{
			this.Dispose(false);
		}
		#endregion
		#region Dispose
		protected virtual void Dispose(bool disposeEvenManagedStuff)
		{
			if (!disposeEvenManagedStuff)
			{
				// we need to protect against the case when the method is called
				// from the destructor but in such case we must not dispose the
				// managed things because the destructor is called only when the
				// object is not referenced any more and then referenced objects
				// (members of this instance) could have been already disposed or
				// finalized. In such a case the referenced object will have a
				// destructor and is also being destructed by the garbage collector.
			}
			else
			{
				if (this.Switches != null)
				{
					// Detached before Clear so that clearing raises no Changed; afterwards
					// Switches returns null.
					this.m_items.Changed -= new Brimerel.MethodEditor.Link.Toolbox.SignallingListEventHandler<Brimerel.MethodEditor.Link.Data.ITunefileData>(Switches_Changed);
					this.m_items.Clear();
					this.m_items = null;
				}
			}
		}
		
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
		#region methods
		void Switches_Changed(object sender, Link.Toolbox.ISignallingListEventArgs<Link.Data.ITunefileData> e)
		{
			// Raises only when the list reports an actual addition, removal or update.
			this.OnChanged(e.Added.Count != 0 || e.Removed.Count != 0 || e.Updated.Count != 0);
		}
		#endregion
		#region fields
		#endregion
		#region Properties
		public Brimerel.MethodEditor.Link.Toolbox.ISignallingList<Brimerel.MethodEditor.Link.Data.ITunefileData> Switches
		{
			get
			{
				return m_items;
			}
		}
		#endregion
		#region events
		public void OnChanged(System.EventArgs e)
		{
			// With no handler attached, nothing is raised and nothing is remembered for a later
			// resume.
			if (Changed != null)
			{
				if (m_delayCount == 0)
				{
					m_delayedChanged = false;
					Changed(this, e);
					return;
				}
				else
				{
					m_delayedChanged = true;
				}
			}
		}

		public event EventHandler Changed;
		protected object SuspendOnChanged(object arg)
		{
			m_delayCount++;

			return null;
		}
		protected object ResumeOnChanged(object arg)
		{
			// Guards against more resumes than suspends, which would otherwise drive the count
			// below zero.
			if (m_delayCount == 0)
			{
				return null;
			}
			// Only the outermost resume raises Changed, and only once, if a change was held back
			// while suspended.
			if (--m_delayCount == 0 && m_delayedChanged == true)
			{
				this.OnChanged(System.EventArgs.Empty);
			}

			return null;
		} 
		/// <summary>
		/// raises the 'OnChanged' event if 'hasChanged' is set to true
		/// </summary>
		/// <param name="hasChanged"> true if the state of the object has changed and
		/// the owner needs to be informed by raising the OnChanged event</param>
		protected void OnChanged(bool hasChanged)
		{
			if (hasChanged)
			{
				this.OnChanged(EventArgs.Empty);
			}
		}
		#endregion

		#region ICopyTo<TunefilesData> メンバ
		[System.ComponentModel.Browsable(false)]
		public System.IDisposable DelayedUpdate
		{
			get
			{
				return new Brimerel.MethodEditor.Framework.Helper.DelayedChange(new SimpleDelegate(this.SuspendOnChanged), new SimpleDelegate(this.ResumeOnChanged), null);
			}
		}

		public void CopyTo(TunefilesData o)
		{
			if (o == null)
			{
				throw new ArgumentNullException("o");
			}

			// Holds back the target's Changed until the clear and all adds finish, so it gets one
			// event instead of one per entry.
			using (o.DelayedUpdate)
			{
				o.Switches.Clear();
				foreach (Link.Data.ITunefileData scanRANGE in this.Switches)
				{
					// Each target entry is a new TunefileData built from the source entry, not the
					// source instance itself.
					o.Switches.Add(new TunefileData(scanRANGE));
				}
			}
		}
		#endregion
	}
}
