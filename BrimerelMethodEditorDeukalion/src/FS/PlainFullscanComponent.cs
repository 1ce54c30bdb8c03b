/*
 * A full-scan action that serves only as a child (SIM component) of a plain full scan. It holds no
 * children of its own, takes its parent's master id, and is saved as "FullscanComponent.4". Its
 * copy constructor turns an object of a derived reader type into this type.
 */
using System;
using System.Collections.Generic;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Deukalion.FS
{
    internal class PlainFullscanComponent : PlainFullscan
    {
        internal PlainFullscanComponent(IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues)
        {
        }

        internal PlainFullscanComponent(PlainFullscanComponent source)
            : this(source.Toolbox, source.InstrumentValues)
        {
            // The exact type must differ. A PlainFullscanComponent source throws, while a
            // PlainFullscanComponent2 source passes.
            if (source.GetType() == GetType())
            {
                throw new ArgumentException(@"Parameter must be of a derived class type.", "source");
            }

            source.CopyTo(this);
            Guid = source.Guid;
            // The source is disposed after its state and Guid are copied, so the caller must not
            // use it afterwards.
            source.Dispose();
        }

        protected override string XmlName
        {
            get { return "FullscanComponent.4"; }
        }

        protected override bool InheritParentsMasterId
        {
            get { return true; }
        }

        protected override PrometheusAction CreateNewInstance()
        {
            return new PlainFullscanComponent(Toolbox, InstrumentValues);
        }

        public override bool AcceptsInCompound(IAction orphan)
        {
            return false;
        }

        public override bool CanLinkTo(IAction parentCandidate)
        {
            if (parentCandidate == null)
            {
                return false;
            }

            // A parent must be a plain full scan that is not itself a component, so components
            // never nest.
            if (parentCandidate is PlainFullscan && !(parentCandidate is PlainFullscanComponent))
            {
                return true;
            }

            return false;
        }

        public override string PublicName
        {
            get
            {
                return "Full MS — SIM component";
            }
        }
    }
}
