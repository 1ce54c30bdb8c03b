/*
 * Completes the fragmentation view as a PrometheusActionView. Node hands back the owning
 * FsAifFragmentation, and Inform always throws instead of reporting anything.
 */
using System.ComponentModel;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Link;

namespace Brimerel.MethodEditor.Deukalion.FS_AIF
{
    partial class FsAifFragmentationView : PrometheusActionView
    {
        public override void Inform(Reporter reporter)
        {
            throw new System.NotImplementedException("This class should not have the need to implement this functionality.");
        }

        [Browsable(false)]
        public override PrometheusAction Node
        {
            get { return m_parent; }
        }
    }
}
