using System.Drawing;
using System.Drawing.Drawing2D;

using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Management;
using Brimerel.MethodEditor.Link.Toolbox;

using Brimerel.MethodEditor.Generic;

namespace Brimerel.MethodEditor.MindTheGap
{
  /// <summary>
  /// Abstract base for canned experiments; painting, layout and image-manager creation are routed
  /// through an adapter that receives this instance as its ICannedExperiment.
  /// </summary>
  internal abstract class CannedExperiment : MindTheGapAction, ICannedExperiment
  {
    /// <summary>
    /// Reference to ICannedExperiment interface hidden behind an adapter
    /// </summary>
    private CannedExperimentAdapter m_adapter;

    private Image m_defaultImage;

    public CannedExperiment(IToolbox toolbox, InstrumentValues instrumentValues, Image defaultImage) 
      : base(toolbox, instrumentValues) 
    {
      // The image is owned by this instance and is disposed with it, so callers must not dispose
      // it themselves.
      m_defaultImage = defaultImage;

      // give the interface of ICannedExperiment to the new adpater
      m_adapter = new CannedExperimentAdapter(this);
    }

    protected override void Dispose(bool disposeEvenManagedStuff)
    {
      if (disposeEvenManagedStuff)
      {
        // The field is cleared before disposing, so a repeated Dispose finds null and does not
        // dispose the image twice.
        Image i = m_defaultImage;
        m_defaultImage = null;
        if (i != null)
          i.Dispose();
      }

      // Base disposal runs after the image is released, on both the managed and the finalizer
      // path.
      base.Dispose(disposeEvenManagedStuff);
    }

    public virtual Image Image 
    { 
      get { return m_defaultImage; } 
    }

    // for adapter to allow ICannedExperiment access to the image manager
    public IImageManager ImageManagerForAdapter 
    {
      // Exposes the protected image manager so the adapter can read and replace it.
      get { return base.ImageManager; }
      set { base.ImageManager = value; }
    }

    /// <summary>
    /// Public bridge so the adapter can reach the protected PaintText.
    /// </summary>
    public void PaintTextForAdapter(Graphics g, IArea inner, decimal scale)
    {
      base.PaintText(g, inner, scale);
    }

    public override void Layout(IPosition upperLeft)
    {
      // The adapter has to prepare before the base layout runs, since the base layout works from
      // what it prepares.
      m_adapter.PrepareLayout();
      base.Layout(upperLeft);
    }

    protected override void CreateNewImageManager(ISpan size) 
    {
      // Image manager creation is handed to the adapter instead of the base implementation.
      m_adapter.CreateNewImageManager(size);
    }

    protected override void PaintText(Graphics g, IArea inner, decimal scale)
    {
      // no text, would overlay special text rendering which the canned experiments provide
    }

    public override void PaintItem(Graphics g, IActivityNode node, Region region, decimal scale)
    {
      m_adapter.PaintItem(g, node, region, scale);
    }
  }
}
