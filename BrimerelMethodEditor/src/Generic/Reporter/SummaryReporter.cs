#region Using Directives...
using System;
using System.Globalization;
using System.Reflection;
using System.Text;

using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;
#endregion

namespace Brimerel.MethodEditor.Generic.Reporter
{
    /// <summary>
    /// The class used to save information about a <see cref="PrometheusAction"/> for creating summary information.
    /// </summary>
    public class SummaryReporter : Reporter
	{
        #region Fields...
        /// <summary>
        /// Shared with m_helper and with the caller, so all text from this reporter goes into the
        /// caller's builder in call order.
        /// </summary>
        private StringBuilder m_sb;
        private IToolbox m_toolbox;
        private SummaryHelper m_helper;
		#endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SummaryReporter"/> class.
        /// </summary>
        /// <param name="builder">The <see cref="StringBuilder"/> to save the strings to.</param>
        /// <param name="culture">The current culture.</param>
        /// <param name="toolbox">The <see cref="IToolbox"/> instance for retrieval of unit strings.</param>
        /// <param name="action">The <see cref="PrometheusAction"/> of the instance.</param>
        public SummaryReporter( StringBuilder builder, CultureInfo culture, IToolbox toolbox, PrometheusAction action )
            : base( action )
        {
            // The builder is not checked for null here. The header append below dereferences it
            // straight away.
            this.m_sb = builder;
            this.Culture = culture;
            this.m_toolbox = toolbox;
            // The helper is built after Culture is assigned, so it formats with the given culture
            // rather than the base default.
            this.m_helper = new SummaryHelper( this.Culture, this.m_toolbox, this.m_sb );
            // The first output is the action's public name, written bold and underlined in
            // rich-text markup, followed by a tab-stop line. Every later value line relies on
            // those tab stops for its columns.
            builder.AppendLine( @"{\b\ul " + this.Action.PublicName + "}" );
            builder.AppendLine( @"\T 1l\t r\t l" );
        }

        #region Overrides...
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposeEvenManagedStuff"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose( bool disposeEvenManagedStuff )
        {
            if ( disposeEvenManagedStuff )
            {
                // The builder is owned by the caller; only the reference held here is dropped.
                this.m_sb = null;
                this.m_toolbox = null;
                this.m_helper = null;
            }
            // The base call runs last, so the fields of both classes are cleared before Groups is
            // released.
            base.Dispose( disposeEvenManagedStuff );
        }

        /// <summary>
        /// Gets a value indicating whether this instance is a <see cref="SummaryReporter"/>.
        /// </summary>
        /// <value><c>true</c> as this is a <see cref="SummaryReporter"/>.</value>
        public override bool IsGuiSummaryReporter
        {
            get { return true; }
        }

        /// <summary>
        /// Pushes new groups to the group stack.
        /// </summary>
        /// <param name="groupNames">The group names.</param>
        /// <exception cref="ArgumentException"><paramref name="groupNames"/> is empty.</exception>
        public override void StackNewGroups( params string[] groupNames )
        {
            if ( groupNames == null || groupNames.Length == 0 )
            {
                throw new ArgumentException( "An empty group set is not allowed.", "groupNames" );
            }
            // The header is written before the base push, so a rejected push leaves no stray
            // header. Names are joined with dots, so "Scan" and "MS2" give a bold "Scan.MS2". The
            // trailing tab and form-feed characters are appended after the closing brace.
            this.m_sb.AppendLine( @"{\b " + String.Join( ".", groupNames ) + @"}" + "\t\f\t\f" );
            base.StackNewGroups( groupNames );
        }
        #endregion

        /// <summary>
        /// Adds values as strings.
        /// <seealso cref="Reporter.AddValue(string, string[], string, string)"/>
        /// </summary>
        /// <param name="propertyName">The property name used to store the parameter.</param>
        /// <param name="uiValues">The UI values to add.</param>
        /// <param name="current">The current value of <paramref name="propertyName"/>.</param>
        /// <param name="previous">The previous value of <paramref name="propertyName"/>.</param>
        public override void AddValue( string propertyName, string[] uiValues, string current, string previous )
        {
            // Writes display name, value and unit as one tab-separated line. The current and
            // previous arguments are not used by the summary.
            this.m_sb.Append( uiValues[0] );
            this.m_sb.Append( '\t' );
            // A null value or unit becomes an empty column, so the line keeps three columns. The
            // display name at index 0 has no such guard.
            this.m_sb.Append( uiValues[1] ?? "" );
            this.m_sb.Append( '\t' );
            this.m_sb.AppendLine( uiValues[2] ?? "" );
        }

        /// <summary>
        /// Adds values that are neither <see cref="Nullable{T}">Nullable when T=decimal</see>, a <see cref="RangeWithUnit"/>,
        /// nor a <see cref="NumberWithUnit"/>.
        /// </summary>
        /// <param name="view">The property view containing the value.</param>
        /// <param name="propertyName">The name of the <see cref="PrometheusActionViewPropertyAttribute"/> of the property.</param>
        /// <param name="current">The value of the property in the current method.</param>
        /// <param name="previous">The value of the property in the previous method.</param>
        public override void AddValue( IPrometheusActionView view, string propertyName, object current, object previous )
        {
            Type viewType = view.GetType();
            // The summary shows the live value read from the view property, not the current and
            // previous values handed in. An unknown property name makes GetProperty return null
            // and this line throw.
            object value = viewType.GetProperty( propertyName ).GetValue( view, null );
            this.m_sb.AppendLine( this.m_helper.GetSummaryText( value, viewType, propertyName ) );
        }

        /// <summary>
        /// Adds values that are <see cref="Nullable{T}">Nullable when T=decimal</see>.
        /// </summary>
        /// <param name="view">The property view containing the value.</param>
        /// <param name="propertyName">The name of the <see cref="PrometheusActionViewPropertyAttribute"/> of the property.</param>
        /// <param name="current">The value of the property in the current method.</param>
        /// <param name="previous">The value of the property in the previous method.</param>
        public override void AddValue( IPrometheusActionView view, string propertyName, decimal? current, decimal? previous )
        {
            Type viewType = view.GetType();
            var pi = viewType.GetProperty( propertyName );
            object value = pi.GetValue( view, null );
            decimal? dvalue = null;
            // A null property value stays null and is passed to the helper as an empty nullable
            // decimal.
            if ( value != null )
            {
                // Both int and decimal view properties are accepted and widened to decimal. A
                // boxed nullable decimal arrives as a plain decimal, so the nullable branch adds
                // no extra case.
                if ( value is int )
                {
                    dvalue = (int)value;
                }
                else if ( value is decimal )
                {
                    dvalue = (decimal)value;
                }
                else if ( value is decimal? )
                {
                    dvalue = (decimal?)value;
                }
                else
                {
                    // Only numeric view properties can be reported through this overload; any
                    // other type is an argument error.
                    throw new ArgumentException( "The property type " + pi.PropertyType + " is not of a decimal type.", "valueName" );
                }
            }
            this.m_sb.AppendLine( this.m_helper.GetSummaryText( dvalue, viewType, propertyName ) );
        }

        /// <summary>
        /// Adds values that are <see cref="Nullable{T}">Nullable when T=decimal</see>.
        /// </summary>
        /// <param name="view">The property view containing the value.</param>
        /// <param name="propertyName">The name of the <see cref="PrometheusActionViewPropertyAttribute"/> of the property.</param>
        /// <param name="current">The value of the property in the current method.</param>
        /// <param name="previous">The value of the property in the previous method.</param>
        /// <param name="min">The minimum value of the property.</param>
        /// <param name="max">The maximum value of the property.</param>
        public override void AddValue( IPrometheusActionView view, string propertyName, decimal? current, decimal? previous, decimal min, decimal max )
        {
            Type viewType = view.GetType();
            var pi = viewType.GetProperty( propertyName );
            object value = pi.GetValue( view, null );
            decimal? dvalue = null;
            if ( value != null )
            {
                if ( value is int )
                {
                    dvalue = (int)value;
                }
                else if ( value is decimal )
                {
                    dvalue = (decimal)value;
                }
                else if ( value is decimal? )
                {
                    dvalue = (decimal?)value;
                }
                else
                {
                    throw new ArgumentException( "The property type " + pi.PropertyType + " is not of a decimal type.", "valueName" );
                }
            }
            // The min and max limits are passed on to the helper, even though they are not part of
            // the displayed value line.
            this.m_sb.AppendLine( this.m_helper.GetSummaryText( dvalue, viewType, propertyName, min, max ) );
        }

        /// <summary>
        /// Adds values that are a <see cref="RangeWithUnit"/>.
        /// </summary>
        /// <param name="view">The property view containing the value.</param>
        /// <param name="propertyName">The name of the <see cref="PrometheusActionViewPropertyAttribute"/> of the property.</param>
        /// <param name="current">The value of the property in the current method.</param>
        /// <param name="previous">The value of the property in the previous method.</param>
        public override void AddValue( IPrometheusActionView view, string propertyName, IRange current, IRange previous )
        {
            Type viewType = view.GetType();
            var pi = viewType.GetProperty( propertyName );
            // The view property must expose an IUiRange, even though the method was chosen because
            // the model value was an IRange. A null value or any other type throws.
            var value = pi.GetValue( view, null ) as IUiRange;
            if ( value == null )
            {
                throw new ArgumentException( "The property type " + pi.PropertyType + " is not an IUiRange.", "valueName" );
            }
            this.m_sb.AppendLine( this.m_helper.GetSummaryText( value, viewType, propertyName ) );
        }

        /// <summary>
        /// Adds values that are a <see cref="NumberWithUnit"/>.
        /// </summary>
        /// <param name="view">The property view containing the value.</param>
        /// <param name="propertyName">The name of the <see cref="PrometheusActionViewPropertyAttribute"/> of the property.</param>
        /// <param name="current">The value of the property in the current method.</param>
        /// <param name="previous">The value of the property in the previous method.</param>
        public override void AddValue( IPrometheusActionView view, string propertyName, INumberWithUnit current, INumberWithUnit previous )
        {
            Type viewType = view.GetType();
            var pi = viewType.GetProperty( propertyName );
            // A null property value is treated like a wrong type and throws.
            var value = pi.GetValue( view, null ) as INumberWithUnit;
            if ( value == null )
            {
                throw new ArgumentException( "The property type " + pi.PropertyType + " is not an INumberWithUnit.", "valueName" );
            }
            // The cast to object sends the call to the object overload of GetSummaryText, which
            // the object-based AddValue above also uses.
            this.m_sb.AppendLine( this.m_helper.GetSummaryText( (object)value, viewType, propertyName ) );
        }
	}
}
