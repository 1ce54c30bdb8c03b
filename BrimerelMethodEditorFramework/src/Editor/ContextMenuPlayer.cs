// ContextMenuPlayer: shows the IMenuItem entries that nodes and views fill as the context menu of a control.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Brimerel.MethodEditor.Link;

namespace Brimerel.MethodEditor.Framework.Editor
{
    /// <summary>
    /// Plays a list of menu entries as a context menu: Show opens it at a screen point, a
    /// click on an entry calls its OnItemHit, and Closed is raised with this player as sender when
    /// the menu closes. An entry without a header is a separator; an entry with sub-entries opens
    /// them.
    /// </summary>
    public class ContextMenuPlayer : IDisposable
    {
        private Control m_owner;
        private Point m_position;
        private ContextMenuStrip m_menu;

        /// <summary>
        /// Builds the menu; position is in screen coordinates, as every caller passes it.
        /// </summary>
        public ContextMenuPlayer(Control owner, List<IMenuItem> items, PointF position)
        {
            m_owner = owner;
            m_position = Point.Round(position);
            m_menu = new ContextMenuStrip();
            Fill(m_menu.Items, items);
            m_menu.Closed += Menu_Closed;
        }

        public event EventHandler Closed;

        public bool Visible
        {
            get { return m_menu.Visible; }
        }

        public void Show()
        {
            m_menu.Show(m_owner, m_owner.PointToClient(m_position));
        }

        public void Close()
        {
            m_menu.Close();
        }

        public void Dispose()
        {
            m_menu.Closed -= Menu_Closed;
            m_menu.Dispose();
        }

        private void Menu_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            EventHandler handler = Closed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private static void Fill(ToolStripItemCollection target, IList<IMenuItem> items)
        {
            foreach (IMenuItem item in items)
            {
                if (string.IsNullOrEmpty(item.Header))
                {
                    target.Add(new ToolStripSeparator());
                    continue;
                }
                ToolStripMenuItem entry = new ToolStripMenuItem(item.Header, item.Image);
                if (item.HasCheckbox)
                {
                    entry.Checked = item.Checked;
                }
                if (item.Items != null && item.Items.Count > 0)
                {
                    Fill(entry.DropDownItems, item.Items);
                }
                else
                {
                    IMenuItem hit = item;
                    entry.Click += delegate(object sender, EventArgs e)
                    {
                        hit.OnItemHit();
                    };
                }
                target.Add(entry);
            }
        }
    }
}
