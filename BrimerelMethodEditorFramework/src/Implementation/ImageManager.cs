/*
 * Produces glow-decorated, resized node icons and composite drag cursors. ImageManager.Initialize
 * finds or creates, under a lock on the shared InstanceData, one InnerImageManager per source
 * Image, so managers given the same Image share a cache. InnerImageManager.Get renders a full-size
 * image per ActivityNodeState once: a red halo is built from the source alpha by EmbossRed and
 * then tinted and composited with the source by ApplyGlow. It then caches a resized copy per
 * requested size. ImagePainter draws the cached images for nodes through the Toolbox, and
 * CursorFrom and Destroy build and release cursors with an image below the pointer.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;

using Brimerel.MethodEditor.Framework.Editor.Helper;

namespace Brimerel.MethodEditor.Framework.Implementation
{
    /// <summary>
    /// ImageManager
    /// </summary>
    internal class ImageManager : IImageManager
    {
        /// <summary>
        /// Owns a clone of the source image and the images derived from it; Dispose releases them.
        /// </summary>
        internal class InnerImageManager : IDisposable
        {
            Image                               m_sourceImage;
            Size                                m_sourceSize;
            Bitmap                              m_red;
            /// <summary>
            /// Full-size rendering per state, indexed by the state's integer value and filled on
            /// demand; the None slot holds the source image itself.
            /// </summary>
            List<Image>                         m_sources = new List<Image>(8);
            /// <summary>
            /// For each requested Size, a list of resized images indexed by state, each made from
            /// the matching m_sources entry.
            /// </summary>
            Dictionary<Size,List<Image>>        m_images = new Dictionary<Size,List<Image>>();
            /// <summary>
            /// 0 until Dispose runs, then 1; set atomically so the finalizer and an explicit
            /// Dispose cannot both release the images.
            /// </summary>
            int                                 m_disposed;

            internal InnerImageManager(Image sourceImage)
            {
                // Cloned so the caller's Image can be disposed or changed without touching the
                // cache.
                m_sourceImage = (Image)sourceImage.Clone();
                m_sourceSize = m_sourceImage.Size;
            }

            ~InnerImageManager()
            {
                Dispose(false);
            }

            protected void Dispose(bool disposeEvenManagedStuff)
            {
                // Exchange returns the previous flag, so only the first call gets past this check.
                if( Interlocked.Exchange(ref m_disposed,1) != 0 )
                    return;
                m_sourceImage.Dispose();
                if( m_red != null )
                {
                    m_red.Dispose();
                    m_red = null;
                }
                if( m_images != null )
                {
                    foreach( List<Image> ia in m_images.Values )
                    {
                        foreach( Image im in ia )
                            if( im != null )
                                im.Dispose();
                        ia.Clear();
                    }
                    m_images.Clear();
                    m_images = null;
                }
                foreach( Image im in m_sources )
                    if( im != null )
                        im.Dispose();
                m_sources.Clear();
                m_sources = null;
            }
            public bool Disposed
            {
                get{ return m_disposed != 0; }
            }

            public virtual void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            internal Image SourceImage
            {
                get { return m_sourceImage; }
            }

            internal Size SourceSize
            {
                get { return m_sourceSize; }
            }

            T Get<T>(List<T> list, int index) where T : class
            {
                // Pads the list with nulls up to index so the slot can be read and later assigned.
                // Example: Count 2 and index 5 adds four nulls, making Count 6.
                for( int i = list.Count ; i <= index ; i++ )
                    list.Add(null);
                return list[index];
            }

            T Get<T>(List<T> list, ActivityNodeState state) where T : class
            {
                return Get(list,(int)state);
            }

            internal Image Get(ActivityNodeState state, Size size)
            {
                const int max = 8;

                // Only state values below eight have slots; larger ones are rejected before any
                // list grows.
                if( (int)state >= max )
                    throw new ArgumentOutOfRangeException("state", "state is out of range");

                List<Image>         list;
                if( !m_images.TryGetValue(size,out list) )
                {
                    list = new List<Image>(max);
                    m_images[size] = list;
                }
                // An image already made for this state and size is returned as is, so callers
                // share that instance.
                Image               im = Get(list,state);
                if( im == null )
                {
                    // The red halo is built once, on the first request for a state other than
                    // None, and reused for every glow.
                    if( m_red == null && state != ActivityNodeState.None )
                    {
                        Bitmap          bm = m_sourceImage as Bitmap;
                        // EmbossRed takes a Bitmap, so any other Image, or a bitmap in another
                        // pixel format, is first drawn onto a transparent 32bpp ARGB bitmap of the
                        // same size.
                        if( bm == null || bm.PixelFormat != PixelFormat.Format32bppArgb )
                        {
                            bm = new Bitmap(m_sourceImage.Width,m_sourceImage.Height,PixelFormat.Format32bppArgb);
                            using( Graphics g = Graphics.FromImage(bm) )
                            {
                                g.Clear(Color.Transparent);
                                g.DrawImage(m_sourceImage,Point.Empty);
                            }
                        }
                        m_red = EmbossRed(bm,4);
                    }
                    
                    Image           sim = Get(m_sources,state);

                    if( sim == null )
                    {
                        // Each state picks a gamma for the source and a halo colour; a transparent
                        // colour has alpha 0, which removes the halo, so TentativeClear is only
                        // the source drawn with gamma 0.5.
                        switch( state )
                        {
                        case ActivityNodeState.None:
                            m_sources[(int)state] = m_sourceImage;
                            break;
                        case ActivityNodeState.Selected:
                            m_sources[(int)state] = ApplyGlow(m_sourceImage,1.0f,SystemColors.Highlight,m_red);
                            break;
                        case ActivityNodeState.TentativeClear:
                            m_sources[(int)state] = ApplyGlow(m_sourceImage,0.5f,Color.Transparent,m_red);
                            break;
                        case ActivityNodeState.TentativeSelect:
                            m_sources[(int)state] = ApplyGlow(m_sourceImage,0.5f,SystemColors.Highlight,m_red);
                            break;
                        case ActivityNodeState.Highlighted:
                            m_sources[(int)state] = ApplyGlow(m_sourceImage,2.0f,Color.DarkGoldenrod,m_red);
                            break;
                        case ActivityNodeState.TentativeHighlighted:
                            m_sources[(int)state] = ApplyGlow(m_sourceImage,2.0f,Color.Goldenrod,m_red);
                            break;
                        case ActivityNodeState.PostSelectHighlighted:
                            m_sources[(int)state] = ApplyGlow(m_sourceImage,1.0f,Color.DarkGoldenrod,m_red);
                            break;
                        case ActivityNodeState.TentativePostSelectHighlighted:
                            m_sources[(int)state] = ApplyGlow(m_sourceImage,1.0f,Color.Goldenrod,m_red);
                            break;
                        default:
                            // Reached only by state values below eight that have no case here.
                            throw new ArgumentException("state is not handled in full order","state");
                        }
                        sim = m_sources[(int)state];
                    }
                    // Resize always returns a new bitmap, even at the source size, so each cached
                    // entry is its own image.
                    im = Resize(sim,size);
                    list[(int)state] = im;
                }
                return im;
            }

            /// <summary>
            /// Weight table shared by all instances, rebuilt when a different neighbour count is
            /// asked for; the initial empty array has upper bound -1, so the first call always
            /// builds it.
            /// </summary>
            private static double[,]    m_multiplier = new double[0,0];

            /// <summary>
            /// Builds a pure red image whose alpha spreads the source alpha outward: each output
            /// pixel takes the largest weighted alpha inside a square of radius neighbors around
            /// it. Rows are first copied, padding included, into managed arrays so the source can
            /// be unlocked before the loops.
            /// </summary>
            private Bitmap EmbossRed(Bitmap image, int neighbors)
            {
                Rectangle           rect = new Rectangle(Point.Empty,image.Size);
                Size                size = image.Size;
                Bitmap              result = new Bitmap(size.Width,size.Height,PixelFormat.Format32bppArgb);
                BitmapData          data = image.LockBits(rect,ImageLockMode.ReadOnly,PixelFormat.Format32bppArgb);
                IntPtr              scan = data.Scan0;
                byte[][]            copy = new byte[data.Height][];
                byte[][]            done = new byte[data.Height][];

                for( int i = 0 ; i < data.Height ; i++ )
                {
                    copy[i] = new byte[data.Stride];
                    done[i] = new byte[data.Stride];
                    System.Runtime.InteropServices.Marshal.Copy(scan,copy[i],0,data.Stride);
                    scan = (IntPtr)((long)(IntPtr)scan + data.Stride);
                }
                image.UnlockBits(data);

                int             gaussian = neighbors;

                if( m_multiplier.GetUpperBound(0) != neighbors * 2 )
                {
                    m_multiplier = new double[neighbors*2+1,neighbors*2+1];
                    // Weights fall linearly with distance over neighbors+1 pixels. With neighbors
                    // 4 the scale is 5: offset 0 weighs 1, offset (0,4) weighs 1 - 4/5 = 0.2, and
                    // offset (3,4) lies at distance 1 and weighs 0.
                    double           scale = gaussian + 1;
                    for( int i = 0 ; i < neighbors + 1 ; i++ )
                    {
                        for( int j = 0 ; j < neighbors + 1 ; j++ )
                        {
                            double          x = j / scale;
                            double          y = i / scale;

                            double          d = Math.Max(0.0,1.0 - Math.Sqrt(x*x+y*y));

                            // Only one quadrant is computed; the four writes mirror it around the
                            // centre index.
                            m_multiplier[gaussian+i,gaussian+j] = d;
                            m_multiplier[gaussian-i,gaussian+j] = d;
                            m_multiplier[gaussian+i,gaussian-j] = d;
                            m_multiplier[gaussian-i,gaussian-j] = d;
                        }
                    }
                }
                for( int y = 0 ; y < data.Height ; y++ )
                {
                    for( int x = 0 ; x < data.Width ; x++ )
                    {
                        double      value = 0.0;
                        for( int i = -neighbors ; i <= neighbors ; i++ )
                        {
                            int         j = y + i;
                            if( j >= 0 && j < data.Height )
                            {
                                for( int k = -neighbors ; k <= neighbors ; k++ )
                                {
                                    int         l = x + k;
                                    if( l >= 0 && l < data.Width )
                                    {
                                        // Alpha is byte 3 of each 4-byte pixel. Example: an opaque
                                        // pixel four columns away contributes 0.2 × 255 = 51.
                                        value = Math.Max(value,m_multiplier[i+gaussian,k+gaussian] * copy[j][l*4+3]);
                                    }
                                }
                            }
                        }
                        // The bytes are in blue, green, red, alpha order, so every pixel is full
                        // red and only its alpha varies.
                        done[y][x*4+3] = (byte)Math.Max(0,Math.Min(value,255));
                        done[y][x*4+2] = 255;
                        done[y][x*4+1] = 0;
                        done[y][x*4+0] = 0;
                    }
                }
                data = result.LockBits(rect,ImageLockMode.WriteOnly,PixelFormat.Format32bppArgb);
                scan = data.Scan0;
                for( int i = 0 ; i < data.Height ; i++ )
                {
                    System.Runtime.InteropServices.Marshal.Copy(done[i],0,scan,data.Stride);
                    scan = (IntPtr)((long)(IntPtr)scan + data.Stride);
                }
                result.UnlockBits(data);

                return result;
            }
            #region ApplyGlow

            /// <summary>
            /// Draws the halo tinted to color, then the source over it with the given gamma, onto a
            /// new transparent bitmap of the source size. The matrix maps the halo's red channel to
            /// all three output channels scaled by color's R, G and B, drops its green and blue,
            /// and scales alpha by color.A / 255; because the halo is pure red, its pixels come out
            /// in color.
            /// </summary>
            private Image ApplyGlow(Image source, float gamma, Color color, Bitmap red)
            {
                Size            size = source.Size;
                Bitmap          result = new Bitmap(size.Width,size.Height,PixelFormat.Format32bppArgb);
                ColorMatrix     cm = new ColorMatrix();
                cm.Matrix11 = 0.0f;
                cm.Matrix22 = 0.0f;
                cm.Matrix44 = 0.0f;
                cm.Matrix00 = color.R / 255.0f;
                cm.Matrix01 = color.G / 255.0f;
                cm.Matrix02 = color.B / 255.0f;
                cm.Matrix33 = color.A / 255.0f;

                using( Graphics g = Graphics.FromImage(result) )
                {
                    g.Clear(Color.Transparent);
                    ImageAttributes ia = new ImageAttributes();
                    ia.SetColorMatrix(cm);
                    g.DrawImage(red,
                        new Rectangle(Point.Empty,size),
                        0,0,source.Width,source.Height,
                        GraphicsUnit.Pixel,ia);
                    // The same attributes serve the source, so the colour matrix is cleared first
                    // and only the gamma applies.
                    ia.ClearColorMatrix();
                    ia.SetGamma(gamma,ColorAdjustType.Bitmap);
                    g.DrawImage(source,
                        new Rectangle(Point.Empty,size),
                        0,0,source.Width,source.Height,
                        GraphicsUnit.Pixel,ia);
                }

                return result;
            }

            #endregion ApplyGlow

        }


        /// <summary>
        /// Returns a new bitmap of the given size with the source stretched over it by bicubic
        /// interpolation. A zero or negative width or height gives a transparent 1×1 bitmap
        /// instead, because a Bitmap cannot be built with such dimensions.
        /// </summary>
        internal static Image Resize(Image source, Size size)
        {
            bool            ok = true;
            if( size.Width <= 0 || size.Height <= 0 )
            {
                ok = false;
                size = new Size(1,1);
            }

            Bitmap          result = new Bitmap(size.Width,size.Height);

            using( Graphics g = Graphics.FromImage(result) )
            {
                g.Clear(Color.Transparent);
                if( ok )
                {
                    g.SmoothingMode = SmoothingMode.None;
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.CompositingQuality = CompositingQuality.HighQuality;
                    g.CompositingMode = CompositingMode.SourceOver;

                    g.DrawImage(source,
                        new Rectangle(Point.Empty, size),
                        0,0,source.Width,source.Height,
                        GraphicsUnit.Pixel);
                }
            }
            return result;
        }

        /// <summary>
        /// Creates a cursor from another cursor with an image at the bottom (scaled to maximum width/height)
        /// </summary>
        /// <param name="cursor">cursor used to draw</param>
        /// <param name="image">image displayed below the cursor</param>
        /// <param name="maxSize">the maximum size of the image (it will not scale any larger!)</param>
        /// <returns>the new cursor</returns>
        public static Cursor CursorFrom(Cursor cursor, Image image, Size maxSize)
        {
            Size    csize = cursor.Size;
            Cursor  result = null;

            // Images that already fit keep their size; larger ones are scaled by the smaller of
            // the two ratios to keep their aspect. Example: 64×32 with maximum 32×32 gives height
            // ratio 1 and width ratio 0.5, so the image becomes 32×16.
            if( image.Height <= maxSize.Height && image.Width <= maxSize.Width )
                maxSize = image.Size;
            else
            {
                double heightScale = (double)maxSize.Height / image.Height;
                double widthScale = (double)maxSize.Width / image.Width;
                if( widthScale > heightScale )
                    maxSize = new Size((int)(heightScale*image.Width),(int)(heightScale*image.Height));
                else
                    maxSize = new Size((int)(widthScale*image.Width),(int)(widthScale*image.Height));
            }
            // The canvas holds the cursor at the top and the image directly below; its width
            // covers the wider of the two.
            using( Bitmap canvas = new Bitmap(Math.Max(csize.Width,maxSize.Width),csize.Height + maxSize.Height) )
            {
                using( Graphics g = Graphics.FromImage(canvas) )
                {
                    g.Clear(Color.Transparent);
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    g.CompositingQuality = CompositingQuality.HighQuality;
                    Rectangle   position = new Rectangle(new Point(0,csize.Height),maxSize);
                    g.DrawImage(image,position,new Rectangle(Point.Empty,image.Size),GraphicsUnit.Pixel);
                    cursor.Draw(g,new Rectangle(Point.Empty,csize));
                    // GetHicon makes a temporary icon. Its bitmaps are read with GetIconInfo, the
                    // flag is switched to cursor, the original hot spot is copied, and
                    // CreateIconIndirect makes the new handle. The temporary icon is then
                    // destroyed, while the bitmaps and the new handle stay in the IconCleanup
                    // stored in Tag until Destroy.
                    IntPtr          iconHandle = canvas.GetHicon();
                    IconCleanup     icon = new IconCleanup();
                    icon.Info = new Iconinfo();
                    GetIconInfo(iconHandle,ref icon.Info);
                    icon.Info.Icon = false;
                    icon.Info.XHotspot = cursor.HotSpot.X;
                    icon.Info.YHotspot = cursor.HotSpot.Y;
                    icon.Icon = CreateIconIndirect(ref icon.Info);
                    result = new Cursor(icon.Icon);
                    result.Tag = icon;
                    DestroyIcon(iconHandle);
                }
            }

            return result;
        }

        /// <summary>
        /// Destroy created cursor
        /// </summary>
        /// <param name="cursor">cursor to destroy</param>
        public static void Destroy(Cursor cursor)
        {
            // Cursors not made by CursorFrom carry no IconCleanup in Tag and are only disposed.
            IconCleanup         icon = cursor.Tag as IconCleanup;
            if( icon != null )
            {
                // Tag is cleared first so a second Destroy on the same cursor does not free the
                // handles again.
                cursor.Tag = null;
                icon.Dispose();
            }

            cursor.Dispose();
        }

        #region IconCleanup

        /// <summary>
        /// Holds the native handles behind a cursor made by CursorFrom. Dispose frees each non-zero
        /// handle, zeroes it so a repeat call skips it, and ignores exceptions from the native
        /// calls.
        /// </summary>
        class IconCleanup : IDisposable
        {
            public Iconinfo Info;
            public IntPtr Icon;
            public void Dispose()
            {
                if( Info.HbmColor != IntPtr.Zero )
                {
                    try { DeleteObject(Info.HbmColor); } catch {}
                    Info.HbmColor = IntPtr.Zero;
                }
                if( Info.HbmMask != IntPtr.Zero )
                {
                    try { DeleteObject(Info.HbmMask); } catch {}
                    Info.HbmMask = IntPtr.Zero;
                }
                if( Icon != IntPtr.Zero )
                {
                    try { DestroyIcon(Icon); } catch {}
                    Icon = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Sequential layout matching the native ICONINFO passed to GetIconInfo and
        /// CreateIconIndirect; Icon false marks a cursor, whose hot spot fields then apply.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct Iconinfo
        {
            public bool Icon;
            public Int32 XHotspot;
            public Int32 YHotspot;
            public IntPtr HbmMask;
            public IntPtr HbmColor;
        }

        [DllImport("user32.dll")]
        static extern bool GetIconInfo(IntPtr icon, ref Iconinfo iconInfo);

        [DllImport("user32.dll")]
        static extern bool DestroyIcon(IntPtr icon);

        [DllImport("gdi32.dll")]
        static extern bool DeleteObject(IntPtr gdiObject);

        [DllImport("user32.dll")]
        static extern IntPtr CreateIconIndirect(ref Iconinfo icon);

        #endregion IconCleanup

        /// <summary>
        /// Initializes the ImageManager
        /// </summary>
        /// <param name="instanceData">The instance data</param>
        public ImageManager(InstanceData instanceData)
        {
            m_instanceData = instanceData;
        }

        /// <summary>
        /// Initializs the Image Manager
        /// </summary>
        /// <param name="sourceImage">the source image</param>
        public void Initialize(Image sourceImage)
        {
            InnerImageManager                       manager = null;

            // The lock makes two managers initialized with the same Image at the same time end up
            // with one shared InnerImageManager.
            lock( m_instanceData )
            {
                if( !m_instanceData.ImageBunch.TryGetValue(sourceImage,out manager) )
                {
                    manager = new InnerImageManager(sourceImage);
                    m_instanceData.ImageBunch[sourceImage] = manager;
                }
            }

            // Initialize must run before Get, SourceImage or SourceSize, which all dereference
            // m_manager.
            m_manager = manager;
        }

        /// <summary>
        /// Get an image for specified state and size
        /// </summary>
        /// <param name="state">state of image (see <see cref="ActivityNodeState"/>)</param>
        /// <param name="size">size of Image</param>
        /// <returns>the correct image</returns>
        public Image Get(ActivityNodeState state, Brimerel.MethodEditor.Link.Toolbox.ISpan size)
        {
            // The span is turned into a Size by Round, and that Size is the cache key, so spans
            // that convert alike share one image.
            Size                    sz = size.Round();
            return m_manager.Get(state,sz);
        }

        /// <summary>
        /// Gets the source image (the original image with no glow applied) (Allow 'clone' creation)
        /// </summary>
        /// <value>The source image.</value>
        public Image SourceImage
        {
            get { return m_manager.SourceImage; }
        }

        /// <summary>
        /// Gets the size of the source image
        /// </summary>
        /// <value>The size of the source image.</value>
        public ISpan SourceSize
        {
            get { return new Span(m_manager.SourceSize); }
        }

        private InnerImageManager                       m_manager;
        private InstanceData                            m_instanceData;
    }

    /// <summary>
    /// Draws images for ActivityNodes
    /// </summary>
    class ImagePainter : IPaintForms
    {
        internal ImagePainter(Toolbox toolbox, IImageManager manager)
        {
            m_toolbox = toolbox;
            m_manager = manager;
        }

        /// <summary>
        /// Paint a link between iconic nodes
        /// </summary>
        /// <param name="g">graphics object</param>
        /// <param name="parent">parent node</param>
        /// <param name="child">child node</param>
        /// <param name="region">region to exclude once drawn</param>
        /// <param name="scale">client scale to screen scale</param>
        public void PaintLink(Graphics g, IActivityNode parent, IActivityNode child, Region region, decimal scale)
        {
            m_toolbox.PaintStandardLink(g,parent,child,Orientation.Horizontal,region,scale);
        }

        /// <summary>
        /// Paint the Node
        /// </summary>
        /// <param name="g">The graphics object</param>
        /// <param name="node">The ActivityNode object</param>
        /// <param name="region">region to exclude once drawn</param>
        /// <param name="scale">client scale to screen scale</param>
        public void PaintItem(Graphics g, IActivityNode node, Region region, decimal scale)
        {
            // The managed image is placed by PaintToolbox.Center within the node's core bounds and
            // drawn at that area scaled to the screen; the unscaled area is excluded from region.
            IArea                   pos = m_toolbox.PaintToolbox.Center(m_manager,node.CoreBounds);
            PaintIcon(m_manager,g,m_toolbox.Scale(pos,scale),node.State);
            region.Exclude(pos.ToRectangeF());
        }

        /// <summary>
        /// Paints an icon.
        /// </summary>
        /// <param name="g">the graphics object.</param>
        /// <param name="node">The node.</param>
        /// <param name="position">The position.</param>
        /// <param name="state">The state.</param>
        /// <param name="scale">client scale to screen scale</param>
        public void PaintIcon(Graphics g, IActivityNode node, IArea position, INodeVisualState state, decimal scale)
        {
            // A null position falls back to the node's core bounds and a null state to the node's
            // own state.
            PaintIcon(m_manager,g,m_toolbox.Scale(m_toolbox.PaintToolbox.Center(m_manager,position ?? node.CoreBounds),scale),state ?? node.State);
        }

        /// <summary>
        /// Paint the image
        /// </summary>
        /// <param name="manager">the hosting manager</param>
        /// <param name="g">the graphics object</param>
        /// <param name="position">the position to draw</param>
        /// <param name="state">state of image</param>
        public static void PaintIcon(IImageManager manager, Graphics g, IArea position, INodeVisualState state)
        {
            // The image is fetched at the area's span and drawn without scaling at its location,
            // so the cached size is the drawn size.
            Image                   icon = manager.Get(state.State,position.Span);
            g.DrawImage(icon,position.Location.ToPointF());
        }

        #region data

        private Toolbox                         m_toolbox;
        private IImageManager                   m_manager;

        #endregion data
    }
}
