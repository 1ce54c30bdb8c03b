using Brimerel.MethodEditor.Link;
using System;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Deukalion.TMT
{
    /// <summary>
    /// The TMT component of a Fullscan action.
    /// </summary>
    internal class Tmt_FullscanComponent : Tmt_Fullscan
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Tmt_FullscanComponent"/> class.
        /// </summary>
        /// <param name="toolbox">The toolbox that is responsible for loading the action.</param>
        /// <param name="instrumentValues">The values on the instrument.</param>
        internal Tmt_FullscanComponent (IToolbox toolbox, InstrumentValues instrumentValues)
            : base (toolbox, instrumentValues)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Tmt_FullscanComponent"/> class.
        /// Creates a copy of the provided action instance.
        /// </summary>
        /// <param name="source">Original action instance to base the copy on. It is disposed after copying.</param>
        /// <exception cref="ArgumentException">If the original action instance is not of a derived class.</exception>
        internal Tmt_FullscanComponent (Tmt_FullscanComponent source)
            : this (source.Toolbox, source.InstrumentValues)
        {
            // Throws when the source's runtime type equals the type being built, so only a source
            // of a different runtime type can be copied.
            if (source.GetType () == this.GetType ())
                throw new ArgumentException ("Parameter must be of a derived class type.", "source");

            // Copying must come before disposal, while the source is still usable.
            source.CopyTo (this);

            // Carries the source's Guid over so the copy keeps the source's identity.
            this.Guid = source.Guid;
            // Disposed last, after its values and Guid were read; the caller must not use the
            // source afterwards.
            source.Dispose ();
        }

        /// <summary>
        /// The name to be used as nodename in XML files in the report.
        /// </summary>
        protected override string XmlName { get { return "TmtComponent.1"; } }

        /// <summary>
        /// Whether the action always inherits its parent's MasterScanId, even on a newly created action.
        /// </summary>
        protected override bool InheritParentsMasterId { get { return true; } }

        /// <summary>
        /// Gets the action's qualities for a check.
        /// </summary>
        public override PrometheusElements Check { get { return 0; } }
        protected override PrometheusAction CreateNewInstance ()
        {
            // A blank instance of this type with the same toolbox and instrument values; no
            // settings are copied.
            return new Tmt_FullscanComponent (base.Toolbox, base.InstrumentValues);
        }
        /// <summary>
        /// Returns true if given orphan is acceptable as a child in a compund method.
        /// </summary>
        /// <param name="orphan">The action to test.</param>
        /// <returns>True if the given action is valid, false otherwise.</returns>
        public override bool AcceptsInCompound (IAction orphan) {
            // Never accepted as a compound child, whatever the orphan, including null.
            return false;
        }
        /// <summary>
        /// Returns <c>true</c> if and only if given candidate is allowed parent for this action.
        /// </summary>
        /// <param name="parentCandidate">A <see cref="IAction"/> action to possibly link to.</param>
        /// <remarks>Returns false if given action is <c>null</c>.
        /// Returns true only if the candidate is a <see cref="Tmt_Fullscan"/> that is not itself a <see cref="Tmt_FullscanComponent"/>.
        /// </remarks>
        public override bool CanLinkTo(IAction parentCandidate) {
            if (null == parentCandidate) {
                return false;
            }
            // The "is" test also matches subclasses, so a component or any subclass of it is
            // refused as a parent and components never nest.
            if (parentCandidate is Tmt_Fullscan && !(parentCandidate is Tmt_FullscanComponent)) {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Returns public (displayed) name.
        /// </summary>
        /// <value>The name of action displayed in the toolbox.</value>
        /// <seealso cref="Brimerel.MethodEditor.Link.IAction.PublicName"/>
        public override string PublicName { get { return "TMT component"; } }
    }
}
