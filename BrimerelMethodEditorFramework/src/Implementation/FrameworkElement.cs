#region using

using System;

using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;

#endregion using

namespace Brimerel.MethodEditor.Framework.Implementation
{
    /// <summary>
    /// Pairs a presenter of type T with a view of type V, checking both types when they are
    /// assigned through the untyped properties.
    /// </summary>
    class FrameworkElement<T,V> : IFrameworkElement, IElementAssignment<V>
        where T : class,INode
        where V : class
    {
        private T           m_presenter;
        private V           m_view;
        private V           m_defaultView;

        /// <summary>
        /// Initializes a new instance of FrameworkElement
        /// </summary>
        /// <param name="presenter">The presenter</param>
        /// <param name="defaultView">The default View</param>
        internal FrameworkElement(T presenter, V defaultView)
        {
            Presenter = presenter;
            // The default view is separate from View; View stays null until it is assigned.
            ReplaceDefaultView(defaultView);
        }

        internal FrameworkElement(T presenter)
        {
            Presenter = presenter;
        }

        /// <summary>
        /// Gets or sets the presenter
        /// </summary>
        /// <exception cref="System.ArgumentException">Invalid Presenter type assigned</exception>
        public INode Presenter
        {
            get { return m_presenter;}
            set
            {
                // Null clears the presenter; any other value of the wrong type throws instead of
                // being stored.
                if( value == null )
                    m_presenter = default(T);
                else
                {
                    T t = value as T;
                    if( t == null )
                        throw new ArgumentException("Presenter must be of type "+typeof(T).Name);
                    m_presenter = t;
                }
            }
        }

        /// <summary>
        /// Gets or sets the view
        /// </summary>
        /// <exception cref="ArgumentException">Invalid View type assigned</exception>
        public object View
        {
            get { return m_view;}
            set
            {
                // Null clears the view, while a non-null object that is not a V throws
                // ArgumentException.
                if( value == null )
                    m_view = default(V);
                else
                {
                    V t = value as V;
                    if( t == null )
                        throw new ArgumentException("View must be of type "+typeof(V).Name);
                    m_view = t;
                }
            }
        }

        /// <summary>
        /// Gets the default view
        /// </summary>
        /// <returns>Returns the default View</returns>
        public object GetDefaultView()
        {
            return m_defaultView;
        }

        /// <summary>
        /// Replace Default View (useful for outer class)
        /// </summary>
        /// <param name="defaultView">The new default View</param>
        public void ReplaceDefaultView(V defaultView)
        {
            m_defaultView = defaultView;
        }
    }
}
