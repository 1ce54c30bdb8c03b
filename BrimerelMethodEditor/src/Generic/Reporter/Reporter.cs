#region Using Directives...
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Threading;

using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;
#endregion

namespace Brimerel.MethodEditor.Generic.Reporter
{
    /// <summary>
    /// Base class for <see cref="Cfr21Reporter"/> and <see cref="SummaryReporter"/>.
    /// </summary>
    public abstract class Reporter : IDisposable
    {
        #region Fields...
        /// <summary>
        /// The disposed flag.
        /// </summary>
        private int m_disposed;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="Reporter"/> class.
        /// </summary>
        /// <param name="action">The <see cref="PrometheusAction"/> that has created this instance.</param>
        protected Reporter( PrometheusAction action )
        {
            // The group stack starts empty, so the first group call must be StackNewGroups.
            // PopStackNewGroups on an empty stack throws.
            this.Groups = new List<string>();
            this.Action = action;
            // Invariant culture is the default for any subclass that does not assign its own
            // culture. SummaryReporter overwrites it with the culture it is given.
            this.Culture = CultureInfo.InvariantCulture;
        }

        #region Properties...
        /// <summary>
        /// Gets the <see cref="PrometheusAction"/> that has created this instance.
        /// </summary>
        public PrometheusAction Action { get; private set; }

        /// <summary>
        /// Gets or sets the culture.
        /// </summary>
        public CultureInfo Culture { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether this is a <see cref="Cfr21Reporter"/> or a <see cref="ChromeleonReporter"/>.
        /// </summary>
        public bool SupportsUi
        {
            // Reports true only when a subclass overrides one of the two type flags below; the
            // base class always yields false.
            get { return this.IsCfr21Reporter || this.IsChromeleonReporter; }
        }

        /// <summary>
        /// Gets a value indicating whether this is a <see cref="Cfr21Reporter"/> or a <see cref="ChromeleonReporter"/>.
        /// </summary>
        public bool SupportsCfr21
        {
            get { return this.IsCfr21Reporter || this.IsChromeleonReporter; }
        }

        /// <summary>
        /// Gets a value indicating whether this is a <see cref="Cfr21Reporter"/>.
        /// </summary>
        public virtual bool IsCfr21Reporter
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether this is a <see cref="ChromeleonReporter"/>.
        /// </summary>
        public virtual bool IsChromeleonReporter
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether this is a <see cref="SummaryReporter"/>.
        /// </summary>
        public virtual bool IsGuiSummaryReporter
        {
            get { return false; }
        }
        #endregion

        /// <summary>
        /// Gets the DisplayNameAttribute text of a property declared on the runtime type of the
        /// view. If the property carries no such attribute, or more than one, the raw property name
        /// is returned unchanged.
        /// </summary>
        public string GetDisplayName( IPrometheusActionView view, string propertyName )
        {
            // Get display name from runtime property attributes
            PropertyInfo pi = view.GetType().GetProperty( propertyName );
            // Looking the name up on the runtime type means a property that exists only on a
            // derived view type is still found. A name that matches nothing throws
            // NotSupportedException rather than returning null.
            if ( pi == null )
            {
                // this assert must never trigger.
                throw new NotSupportedException( "The property \"" + propertyName + "\" is not part of the view \"" + view.GetType() + "\"" );
            }
            // Inherited attributes are not searched, because the second argument is false. Only an
            // attribute declared directly on the matched property counts.
            object[] displayName = pi.GetCustomAttributes( typeof( DisplayNameAttribute ), false ) as DisplayNameAttribute[];
            // Exactly one attribute is required to use it; zero or several fall through to the
            // property name.
            if ( displayName != null && displayName.Length == 1 )
            {
                return ( (DisplayNameAttribute)displayName[0] ).DisplayName;
            }
            return propertyName;
        }

        /// <summary>
        /// Gets the localized display name for the specified <paramref name="propertyName"/> of the <paramref name="parent"/>'s
        /// <see cref="PrometheusAction.CoreView"/>.
        /// </summary>
        /// <param name="parent">The parent <see cref="PrometheusAction"/>.</param>
        /// <param name="propertyName">The name of the <see cref="DisplayNameAttribute"/> of the property.</param>
        /// <returns>The value of the <see cref="DisplayNameAttribute"/> of the specified property.</returns>
        public string GetDisplayName( PrometheusAction parent, string propertyName )
        {
            // The name is resolved against the CoreView of the parent, not against any other view
            // the parent may have.
            return this.GetDisplayName( parent.CoreView, propertyName );
        }

        #region Group handling...
        /// <summary>
        /// Gets the groups.
        /// </summary>
        /// <value>The groups.</value>
        protected List<string> Groups { get; private set; }

        /// <summary>
        /// Determines whether that <paramref name="groupNames"/> passed are on the top of the group stack.
        /// </summary>
        /// <param name="groupNames">The group names.</param>
        /// <returns><c>true</c> if the <paramref name="groupNames"/> are the same as the topmost groups on the stack; otherwise, <c>false</c>.</returns>
        /// <exception cref="InvalidOperationException">Not enough groups are on the stack to perform a comparison.</exception>
        protected bool AreGroupsOnStack( params string[] groupNames )
        {
            // Compares only the top of the stack. For example, with Groups = [A, B, C] and names
            // [B, C], checkIndex is 1 and positions 1 and 2 are compared, so the result is true.
            // Names [A, B] would compare against B and C and give false.
            int checkIndex = this.Groups.Count - groupNames.Length;
            if ( checkIndex < 0 )
            {
                // Asking about more names than are stacked is an error, not a false result.
                // Callers such as PopStackNewGroups therefore need at least as many groups already
                // pushed.
                throw new InvalidOperationException( "Not enough groups are on the stack to perform a comparison." );
            }

            for ( int i = 0; i < groupNames.Length; i++ )
            {
                // Names are compared with ordinal string equality, so case and whitespace
                // differences count as different groups.
                if ( this.Groups[checkIndex + i] != groupNames[i] )
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Pushes new groups to the group stack.
        /// </summary>
        /// <remarks>All elements are added in the order they appear in the parameter array.</remarks>
        /// <param name="groupNames">The group names.</param>
        /// <exception cref="ArgumentException"><paramref name="groupNames"/> is empty.</exception>
        public virtual void StackNewGroups( params string[] groupNames )
        {
            // Null and empty arrays are both rejected, so every push adds at least one entry.
            // Duplicate names are allowed and stacked again.
            if ( groupNames == null || groupNames.Length == 0 )
            {
                throw new ArgumentException( "An empty group set is not allowed.", "groupNames" );
            }
            // The last element of the array becomes the top of the stack.
            this.Groups.AddRange( groupNames );
        }

        /// <summary>
        /// Pops one group from the group stack.
        /// </summary>
        /// <exception cref="InvalidOperationException">Not enough groups are on the stack to perform a removal.</exception>
        public void PopGroup()
        {
            this.PopGroups( 1 );
        }

        /// <summary>
        /// Pops <paramref name="count"/> groups from the group stack.
        /// </summary>
        /// <param name="count">The amount of groups to pop.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="count"/> is to small (minimum: 1).</exception>
        /// <exception cref="InvalidOperationException">Not enough groups are on the stack to perform a removal.</exception>
        public virtual void PopGroups( int count )
        {
            if ( count < 1 )
            {
                throw new ArgumentOutOfRangeException( "count", "The count of groups to remove must be positive." );
            }

            // Checked before removal so that a failed pop leaves the stack untouched.
            if ( count > this.Groups.Count )
            {
                throw new InvalidOperationException( "Not enough groups are on the stack to perform a removal." );
            }

            // Removes the topmost count entries. For example, with 5 stacked and count 2, indices
            // 3 and 4 are removed.
            this.Groups.RemoveRange( this.Groups.Count - count, count );
        }

        /// <summary>
        /// Pops and pushes groups to the group stack.
        /// </summary>
        /// <remarks>
        /// <para>If the <paramref name="groupNames"/> are already on the group stack, then nothing will be done.</para>
        /// <para>If the <paramref name="groupNames"/> are not on the group stack, then a pop of the old groups
        /// and a push of the new is performed.</para>
        /// </remarks>
        /// <param name="groupNames">The groups to remove and add.</param>
        /// <seealso cref="PopGroups"/>
        /// <seealso cref="StackNewGroups"/>
        public virtual void PopStackNewGroups( params string[] groupNames )
        {
            if ( groupNames == null || groupNames.Length == 0 )
            {
                throw new ArgumentException( "An empty group set is not allowed.", "groupNames" );
            }

            // If the same names are already on top, nothing is popped or pushed. In
            // SummaryReporter this also means no second group header line is written.
            if ( AreGroupsOnStack( groupNames ) )
            {
                return;
            }
            // Pops exactly as many groups as are being pushed, so the stack depth stays the same.
            // For example, [A, B, C] with names [X, Y] becomes [A, X, Y]. The preceding check
            // throws if fewer groups are stacked than names given.
            this.PopGroups( groupNames.Length );
            // Called virtually, so subclass output such as SummaryReporter's header line happens
            // on every replacement.
            this.StackNewGroups( groupNames );
        }
        #endregion

        #region AddValue overloads...
        /// <summary>
        /// Adds values with UI values.
        /// </summary>
        /// <param name="view">The view containing the value.</param>
        /// <param name="propertyName">The name of the value.</param>
        /// <param name="uiValue">The UI display value of the parameter (no unit).</param>
        /// <param name="uiUnit">The UI display unit string of the parameter.</param>
        /// <param name="current">The value of <paramref name="propertyName"/> in the current method.</param>
        /// <param name="previous">The value of <paramref name="propertyName"/> in the previous method.</param>
        public void AddValue( IPrometheusActionView view, string propertyName, string uiValue, string uiUnit, string current, string previous )
        {
            // The display name always comes from the attribute lookup on the view; the uiValue and
            // uiUnit strings are passed through as given.
            string displayName = this.GetDisplayName( view, propertyName );
            // The array order is display name, value, unit. Overrides index it in that order.
            this.AddValue( propertyName, new[] { displayName, uiValue, uiUnit }, current, previous );
        }

        /// <summary>
        /// Adds values as strings.
        /// </summary>
        /// <param name="propertyName">The property name used to store the parameter.</param>
        /// <param name="uiValues">The three values for <paramref name="propertyName"/> as shown in the UI:
        ///   <list type="bullet">
        ///     <item>The UI display name of the parameter (as localized display name or the method's cfr21 file element name).</item>
        ///     <item>The UI display value of the parameter.</item>
        ///     <item>The UI display unit of the parameter.</item>
        ///   </list>
        /// </param>
        /// <param name="current">The current value of <paramref name="propertyName"/>.</param>
        /// <param name="previous">The previous value of <paramref name="propertyName"/>.</param>
        public abstract void AddValue( string propertyName, string[] uiValues, string current, string previous );

        /// <summary>
        /// Adds values that are neither <see cref="Nullable{T}">Nullable when T=decimal</see>, a <see cref="RangeWithUnit"/>,
        /// nor a <see cref="NumberWithUnit"/>.
        /// </summary>
        /// <param name="view">The property view containing the value.</param>
        /// <param name="propertyName">The name of the <see cref="PrometheusActionViewPropertyAttribute"/> of the property.</param>
        /// <param name="current">The value of the property in the current method.</param>
        /// <param name="previous">The value of the property in the previous method.</param>
        public abstract void AddValue( IPrometheusActionView view, string propertyName, object current, object previous );

        /// <summary>
        /// Adds values that are <see cref="Nullable{T}">Nullable when T=decimal</see>.
        /// </summary>
        /// <param name="view">The property view containing the value.</param>
        /// <param name="propertyName">The name of the <see cref="PrometheusActionViewPropertyAttribute"/> of the property.</param>
        /// <param name="current">The value of the property in the current method.</param>
        /// <param name="previous">The value of the property in the previous method.</param>
        public abstract void AddValue( IPrometheusActionView view, string propertyName, decimal? current, decimal? previous );

        /// <summary>
        /// Adds values that are <see cref="Nullable{T}">Nullable when T=decimal</see>.
        /// </summary>
        /// <param name="view">The property view containing the value.</param>
        /// <param name="propertyName">The name of the <see cref="PrometheusActionViewPropertyAttribute"/> of the property.</param>
        /// <param name="current">The value of the property in the current method.</param>
        /// <param name="previous">The value of the property in the previous method.</param>
        /// <param name="min">The minimum value of the property.</param>
        /// <param name="max">The maximum value of the property.</param>
        public abstract void AddValue( IPrometheusActionView view, string propertyName, decimal? current, decimal? previous, decimal min, decimal max );

        /// <summary>
        /// Adds values that are a <see cref="RangeWithUnit"/>.
        /// </summary>
        /// <param name="view">The property view containing the value.</param>
        /// <param name="propertyName">The name of the <see cref="PrometheusActionViewPropertyAttribute"/> of the property.</param>
        /// <param name="current">The value of the property in the current method.</param>
        /// <param name="previous">The value of the property in the previous method.</param>
        public abstract void AddValue( IPrometheusActionView view, string propertyName, IRange current, IRange previous );

        /// <summary>
        /// Adds values that are a <see cref="NumberWithUnit"/>.
        /// </summary>
        /// <param name="view">The property view containing the value.</param>
        /// <param name="propertyName">The name of the <see cref="PrometheusActionViewPropertyAttribute"/> of the property.</param>
        /// <param name="current">The value of the property in the current method.</param>
        /// <param name="previous">The value of the property in the previous method.</param>
        public abstract void AddValue( IPrometheusActionView view, string propertyName, INumberWithUnit current, INumberWithUnit previous );

        /// <summary>
        /// Populates current and previous from underlying values.
        /// </summary>
        /// <param name="parent">The action containing the value.</param>
        /// <param name="element">The element that describes the value.</param>
        /// <param name="current">The reference that will contain the value of the current method.</param>
        /// <param name="previous">The reference that will contain the value of the previous method.</param>
        /// <param name="propertyType">The type of the <paramref name="current"/> value.</param>
        private void FindValues( PrometheusAction parent, PrometheusElements element, out object current, out object previous, out Type propertyType )
        {
            // Each case pairs the live value of the action with its backup, which serves as the
            // "previous" value. The chosen propertyType drives which AddValue overload the callers
            // dispatch to.
            switch ( element )
            {
                case PrometheusElements.Runtime:
                    current = parent.Runtime;
                    previous = parent.RuntimeBackup;
                    // The type is read from the current value, so the current value must be
                    // non-null for every element except HcdEnergy and SourceEnergy.
                    propertyType = current.GetType();
                    break;
                case PrometheusElements.MassRange:
                    current = parent.MassRange;
                    previous = parent.MassRangeBackup;
                    propertyType = current.GetType();
                    break;
                case PrometheusElements.IsolationRange:
                    current = parent.IsolationRange;
                    previous = parent.IsolationRangeBackup;
                    propertyType = current.GetType();
                    break;
                case PrometheusElements.Resolution:
                    current = parent.Resolution;
                    previous = parent.ResolutionBackup;
                    propertyType = current.GetType();
                    break;

                case PrometheusElements.AgcTarget:
                    current = parent.AgcTarget;
                    previous = parent.AgcTargetBackup;
                    propertyType = current.GetType();
                    break;
                case PrometheusElements.HcdEnergy:
                    current = parent.HcdEnergies;
                    previous = parent.HcdEnergiesBackup;
                    // The type is fixed here rather than read from the value, so a null current
                    // value does not throw at this point.
                    propertyType = typeof( CollisionEnergies );
                    break;
                case PrometheusElements.SourceEnergy:
                    // A missing source energy, current or backup, is reported as 0. After this
                    // substitution the boxed value is a plain decimal, and the type resolves to
                    // decimal.
                    current = parent.SourceEnergy ?? 0m;
                    previous = parent.SourceEnergyBackup ?? 0m;
                    propertyType = current.GetType();
                    break;
                case PrometheusElements.Polarity:
                    current = parent.Polarity;
                    previous = parent.PolarityBackup;
                    propertyType = current.GetType();
                    break;
                case PrometheusElements.MaxInjectTime:
                    current = parent.MaxInjectTime;
                    previous = parent.MaxInjectTimeBackup;
                    propertyType = current.GetType();
                    break;
                case PrometheusElements.Microscans:
                    current = parent.Microscans;
                    previous = parent.MicroscansBackup;
                    propertyType = current.GetType();
                    break;

                case PrometheusElements.Loop_Count:
                    current = parent.Loop_Count;
                    previous = parent.Loop_CountBackup;
                    propertyType = current.GetType();
                    break;
                case PrometheusElements.MsxCount:
                    current = parent.MsxCount;
                    previous = parent.MsxCountBackup;
                    propertyType = current.GetType();
                    break;
                case PrometheusElements.UnderfillRatio:
                    current = parent.UnderfillRatio;
                    previous = parent.UnderfillRatioBackup;
                    propertyType = current.GetType();
                    break;
                case PrometheusElements.DefaultChargeState:
                    current = parent.DefaultChargeState;
                    previous = parent.DefaultChargeStateBackup;
                    propertyType = current.GetType();
                    break;
                case PrometheusElements.IntensityThresholdMinimum:
                    current = parent.IntensityThresholdMinimum;
                    previous = parent.IntensityThresholdMinimumBackup;
                    propertyType = current.GetType();
                    break;

                case PrometheusElements.IntensityThresholdMaximum:
                    current = parent.IntensityThresholdMaximum;
                    previous = parent.IntensityThresholdMaximumBackup;
                    propertyType = current.GetType();
                    break;
                case PrometheusElements.IsotopicPattern:
                    current = parent.IsotopicPattern;
                    previous = parent.IsotopicPatternBackup;
                    propertyType = current.GetType();
                    break;
                case PrometheusElements.Tags:
                    current = parent.Tags;
                    previous = parent.TagsBackup;
                    propertyType = current.GetType();
                    break;
                case PrometheusElements.ProductIons:
                    current = parent.ProductIons;
                    previous = parent.ProductIonsBackup;
                    propertyType = current.GetType();
                    break;
                case PrometheusElements.Inclusion:
                    current = parent.Inclusion;
                    previous = parent.InclusionBackup;
                    propertyType = current.GetType();
                    break;

                case PrometheusElements.Exclusion:
                    current = parent.Exclusion;
                    previous = parent.ExclusionBackup;
                    propertyType = current.GetType();
                    break;

                case PrometheusElements.ExcludeIsotopes:
                    current = parent.ExcludeIsotopes;
                    previous = parent.ExcludeIsotopesBackup;
                    propertyType = current.GetType();
                    break;
                case PrometheusElements.DynamicExclusion:
                    current = parent.DynamicExclusion;
                    previous = parent.DynamicExclusionBackup;
                    propertyType = current.GetType();
                    break;
                case PrometheusElements.ChargeExclusionMask:
                    current = parent.ChargeExclusionMask;
                    previous = parent.ChargeExclusionMaskBackup;
                    propertyType = current.GetType();
                    break;
                case PrometheusElements.LcHoldoff:
                    current = parent.LcHoldoff;
                    previous = parent.LcHoldoffBackup;
                    propertyType = current.GetType();
                    break;

                case PrometheusElements.DdFirstMass:
                    current = parent.DdFirstMass;
                    previous = parent.DdFirstMassBackup;
                    propertyType = current.GetType();
                    break;
                case PrometheusElements.PickOtherIfIdle:
                    current = parent.PickOtherIfIdle;
                    previous = parent.PickOtherIfIdleBackup;
                    propertyType = current.GetType();
                    break;
                case PrometheusElements.RequirePeptideIsodistance:
                    current = parent.RequirePeptideIsodistance;
                    previous = parent.RequirePeptideIsodistanceBackup;
                    propertyType = current.GetType();
                    break;
                case PrometheusElements.NeutralLoss:
                    current = parent.NeutralLoss;
                    previous = parent.NeutralLossBackup;
                    propertyType = current.GetType();
                    break;

                case PrometheusElements.SpectrumDataType:
                    current = parent.SpectrumDataType;
                    previous = parent.SpectrumDataTypeBackup;
                    propertyType = current.GetType();
                    break;
                case PrometheusElements.TargetSorting:
                    current = parent.TargetSorting;
                    previous = parent.TargetSortingBackup;
                    propertyType = current.GetType();
                    break;

                case PrometheusElements.MsxIsochronousInjections:
                    current = parent.MsxIsochronousInjections;
                    previous = parent.MsxIsochronousInjectionsBackup;
                    propertyType = current.GetType();
                    break;
                case PrometheusElements.MsxCountSuggestion:
                    current = parent.MsxCountSuggestion;
                    previous = parent.MsxCountSuggestionBackup;
                    propertyType = current.GetType();
                    break;
                case PrometheusElements.IsolationOffset:
                    current = parent.IsolationOffset;
                    previous = parent.IsolationOffsetBackup;
                    propertyType = current.GetType();
                    break;

                case PrometheusElements.MultipleChargeStates:
                    current = parent.MultipleChargeStates;
                    previous = parent.MultipleChargeStatesBackup;
                    propertyType = current.GetType();
                    break;
                case PrometheusElements.DynamicRt:
                    current = parent.DynamicRt;
                    previous = parent.DynamicRtBackup;
                    propertyType = current.GetType();
                    break;

                case PrometheusElements.DesolvationVoltage:
                    current = parent.DesolvationVoltage;
                    previous = parent.DesolvationVoltageBackup;
                    propertyType = current.GetType();
                    break;

                // Any element not listed above cannot be reported through the element-based
                // AddValue overloads.
                default:
                    throw new NotSupportedException( "The element " + element + " is not supported for finding standard values." );
            }
        }

        /// <summary>
        /// Adds values that are backed by <paramref name="parent"/>'s modifiables.
        /// </summary>
        /// <param name="parent">The parent <see cref="PrometheusAction"/>.</param>
        /// <param name="view">The view of the parent containing the value.</param>
        /// <param name="propertyName">The name of the <see cref="PrometheusActionViewPropertyAttribute"/> of the property.</param>
        /// <param name="element">The element in the parent's modifiables.</param>
        public void AddValue( PrometheusAction parent, IPrometheusActionView view, string propertyName, PrometheusElements element )
        {
            // Resolves the element to values, then routes them by runtime type to the matching
            // abstract AddValue overload that subclasses implement.
            object c, p;
            Type type;
            this.FindValues( parent, element, out c, out p, out type );
            if ( type == typeof( decimal? ) )
            {
                this.AddValue( view, propertyName, (decimal?)c, (decimal?)p );
            }
            else if ( type == typeof( decimal ) )
            {
                this.AddValue( view, propertyName, (decimal)c, (decimal)p );
            }
            else if ( type == typeof( int ) )
            {
                // The int values convert implicitly to decimal?, so integers are reported through
                // the nullable decimal overload.
                this.AddValue( view, propertyName, (int)c, (int)p );
            }
            else if ( c is IRange )
            {
                // The range check comes before the number-with-unit check, so a value implementing
                // both interfaces is reported as a range.
                this.AddValue( view, propertyName, (IRange)c, (IRange)p );
            }
            else if ( c is INumberWithUnit )
            {
                this.AddValue( view, propertyName, (INumberWithUnit)c, (INumberWithUnit)p );
            }
            else
            {
                // Anything not numeric, range or number-with-unit falls back to the object
                // overload, such as enums, booleans and collections.
                this.AddValue( view, propertyName, c, p );
            }
        }

        /// <summary>
        /// Adds values that are backed by <see cref="Reporter.Action"/>'s modifiables.
        /// </summary>
        /// <param name="view">The view of <see cref="Reporter.Action"/> containing the value.</param>
        /// <param name="propertyName">The name of the <see cref="PrometheusActionViewPropertyAttribute"/> of the property.</param>
        /// <param name="element">The element in <see cref="Reporter.Action"/>'s modifiables.</param>
        public void AddValue( IPrometheusActionView view, string propertyName, PrometheusElements element )
        {
            // Uses the Action that created this reporter as the parent.
            this.AddValue( this.Action, view, propertyName, element );
        }

        /// <summary>
        /// Adds values that are backed by <paramref name="parent"/>'s modifiables.
        /// </summary>
        /// <param name="parent">The parent <see cref="PrometheusAction"/>.</param>
        /// <param name="propertyName">The name of the <see cref="PrometheusActionViewPropertyAttribute"/> of the property.</param>
        /// <param name="element">The element in the parent's modifiables.</param>
        public void AddValue( PrometheusAction parent, string propertyName, PrometheusElements element )
        {
            // Uses the CoreView of the parent as the view that owns the property.
            this.AddValue( parent, parent.CoreView, propertyName, element );
        }

        /// <summary>
        /// Adds values that are backed by <see cref="Reporter.Action"/>'s modifiables.
        /// </summary>
        /// <param name="propertyName">The name of the <see cref="PrometheusActionViewPropertyAttribute"/> of the property.</param>
        /// <param name="element">The element in <see cref="Reporter.Action"/>'s modifiables.</param>
        public void AddValue( string propertyName, PrometheusElements element )
        {
            this.AddValue( this.Action, this.Action.CoreView, propertyName, element );
        }

        /// <summary>
        /// Adds values that are backed by <paramref name="parent"/>'s modifiables and have a min and a max (that are not shown in the UI).
        /// </summary>
        /// <param name="parent">The parent <see cref="PrometheusAction"/>.</param>
        /// <param name="view">The view of the parent containing the value.</param>
        /// <param name="propertyName">The name of the <see cref="PrometheusActionViewPropertyAttribute"/> of the property.</param>
        /// <param name="element">The element in the parent's modifiables.</param>
        public void AddValue( PrometheusAction parent, IPrometheusActionView view, string propertyName, PrometheusElements element, decimal min, decimal max )
        {
            // Same resolution as the overload without limits, but only numeric element types are
            // accepted. Ranges and other objects throw ArgumentException here instead of falling
            // back.
            object c, p;
            Type type;
            this.FindValues( parent, element, out c, out p, out type );
            if ( type == typeof( decimal? ) )
            {
                this.AddValue( view, propertyName, (decimal?)c, (decimal?)p, min, max );
            }
            else if ( type == typeof( decimal ) )
            {
                this.AddValue( view, propertyName, (decimal)c, (decimal)p, min, max );
            }
            else if ( type == typeof( int ) )
            {
                // The int values and the limits are widened to decimal through the nullable
                // decimal overload with min and max.
                this.AddValue( view, propertyName, (int)c, (int)p, min, max );
            }
            else
            {
                throw new ArgumentException( "The element type " + element + " is not of a decimal type.", "element" );
            }
        }

        /// <summary>
        /// Adds values that are backed by <paramref name="parent"/>'s modifiables and have a min and a max (that are not shown in the UI).
        /// </summary>
        /// <param name="view">The view of the parent containing the value.</param>
        /// <param name="propertyName">The name of the <see cref="PrometheusActionViewPropertyAttribute"/> of the property.</param>
        /// <param name="element">The element in the parent's modifiables.</param>
        public void AddValue( IPrometheusActionView view, string propertyName, PrometheusElements element, decimal min, decimal max )
        {
            // The parent is the Action of this reporter, not a separate argument.
            this.AddValue( this.Action, view, propertyName, element, min, max );
        }

        /// <summary>
        /// Adds values that are backed by <paramref name="parent"/>'s modifiables and have a min and a max (that are not shown in the UI).
        /// </summary>
        /// <param name="parent">The parent <see cref="PrometheusAction"/>.</param>
        /// <param name="propertyName">The name of the <see cref="PrometheusActionViewPropertyAttribute"/> of the property.</param>
        /// <param name="element">The element in the parent's modifiables.</param>
        public void AddValue( PrometheusAction parent, string propertyName, PrometheusElements element, decimal min, decimal max )
        {
            this.AddValue( parent, parent.CoreView, propertyName, element, min, max );
        }

        /// <summary>
        /// Adds values that are backed by <see cref="Reporter.Action"/>'s modifiables and have a min and a max (that are not shown in the UI).
        /// </summary>
        /// <param name="propertyName">The name of the <see cref="PrometheusActionViewPropertyAttribute"/> of the property.</param>
        /// <param name="element">The element in <see cref="Reporter.Action"/>'s modifiables.</param>
        public void AddValue( string propertyName, PrometheusElements element, decimal min, decimal max )
        {
            this.AddValue( this.Action, this.Action.CoreView, propertyName, element, min, max );
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Finalizes an instance of the <see cref="Reporter"/> class.
        /// </summary>
        ~Reporter()
        {
            // The flag is set before cleanup so Disposed reads true from here on.
            this.m_disposed = 1;
            // Passing false skips the managed cleanup. The fields referenced there may already
            // have been collected during finalization.
            this.Dispose( false );
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposeEvenManagedStuff"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose( bool disposeEvenManagedStuff )
        {
            // Managed references are released only on an explicit Dispose. After that, Culture,
            // Action and Groups are null, and any further reporting call fails.
            if ( disposeEvenManagedStuff )
            {
                this.Culture = null;
                this.Action = null;

                try
                {
                    // An exception from clearing is swallowed, so that nulling the reference below
                    // always runs.
                    this.Groups.Clear();
                }
                catch
                {
                }
                this.Groups = null;
            }
        }

        /// <summary>
        /// Returns a value indicating whether this instance has been disposed of.
        /// </summary>
        /// <value><c>true</c> if this instance has been disposed of; otherwise, <c>false</c>.</value>
        public bool Disposed
        {
            get { return this.m_disposed != 0; }
        }

        /// <summary>
        /// Performs tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // The atomic exchange lets only the first caller, even across threads, run the
            // cleanup. Later calls return at once.
            if ( Interlocked.Exchange( ref this.m_disposed, 1 ) != 0 )
            {
                return;
            }
            this.Dispose( true );
            // Cleanup has already run, so the finalizer is not needed.
            GC.SuppressFinalize( this );
        }
        #endregion
    }
}
