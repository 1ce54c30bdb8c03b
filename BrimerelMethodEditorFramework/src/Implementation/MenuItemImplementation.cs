/*
 * Holds the data for one menu entry: an image, header text, an optional checkbox state, a tag and
 * an optional list of child entries. Only Items and Tag can change after construction. Click
 * handlers attach through ItemHit, and OnItemHit raises it with the item itself as sender.
 */
namespace Brimerel.MethodEditor.Framework.Implementation
{
    using Brimerel.MethodEditor.Link;
    using System;
    using System.Drawing;
    using System.Collections.Generic;

    public class MenuItemImplementation : IMenuItem
    {
        private System.Drawing.Image m_image;
        private string m_header;
        private IList<IMenuItem> m_items;
        private bool m_hasCheckbox, m_checked;
        private object m_tag;

        internal MenuItemImplementation(System.Drawing.Image image, string header, IList<IMenuItem> items, bool hasCheckbox, bool isChecked, object tag, EventHandler itemHit) {
            m_image = image; m_header = header; m_items = items; m_checked = isChecked;
            m_tag = tag;
            // A null handler is skipped, so an item can be built with no click handler.
            if (itemHit != null) ItemHit += itemHit;
            m_hasCheckbox = hasCheckbox;
        }

        public System.Drawing.Image Image { get { return m_image; } }
        public string Header { get { return m_header; } }
        public IList<IMenuItem> Items { get { return m_items; } set { m_items = value; } }
        public bool HasCheckbox { get { return m_hasCheckbox; } }
        public bool Checked { get { return m_checked; } }
        public object Tag { get { return m_tag; }  set { m_tag = value; } }

        public event System.EventHandler ItemHit;

        public void OnItemHit()
        {
            // With no subscribers, raising the hit does nothing.
            if (ItemHit != null)
                ItemHit(this, EventArgs.Empty);
        }
    }
}
