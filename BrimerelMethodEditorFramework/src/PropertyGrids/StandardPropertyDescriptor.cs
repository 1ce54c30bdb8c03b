/*
 * Exposes one reflected property of a container object to a property grid as a PropertyDescriptor.
 * The constructor reads the property's attributes once to set its category, description, display
 * name, read-only state and default value, and to choose a type converter and UI editor. It then
 * works out a context-dependent lend and default value from the parent of the node that owns the
 * container, and the Container setter repeats that work. Converters and editors come either from
 * EditorAttribute entries, built by matching their constructors through reflection, or from
 * built-in ones chosen by the property's type. When piggybacks are on, SetValue also walks child
 * nodes and link helpers and copies the new value into each child whose same-named property has a
 * LendAttribute matching its parent.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ComponentModel.Design;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link;
using System.Diagnostics;

namespace Brimerel.MethodEditor.Framework.PropertyGrids
{
    /// <summary>
    /// This class is connected to a TypeAccessor via a AccessorInfo to extract all the properties 
    /// that are contained in a accessor. They are then provided via the PropertyGrids as edit proxies.
    /// </summary>
    [Browsable(false)]
    public class StandardPropertyDescriptor : PropertyDescriptor
    {
        /// <summary>
        /// Used to look up same-named properties on containers and children, covering instance and
        /// static, public and non-public members.
        /// </summary>
        private const BindingFlags PropertyBindings = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetProperty | BindingFlags.SetProperty;
        private PropertyInfo m_info;
        private PropertyContainer m_accessor;
        /// <summary>
        /// Maps an editor base type, such as UITypeEditor or TypeConverter, to the editor type
        /// named by an EditorAttribute. A later attribute with the same base type replaces an
        /// earlier one.
        /// </summary>
        private Dictionary<Type, Type> m_editors = new Dictionary<Type,Type>();
        /// <summary>
        /// EvaluateActiveValues picks the first entry in this list whose Type matches the parent
        /// container.
        /// </summary>
        private List<Brimerel.MethodEditor.Link.PropertyGrids.LendAttribute> m_lends = new List<Brimerel.MethodEditor.Link.PropertyGrids.LendAttribute>();
        /// <summary>
        /// Searched in declaration order for the first entry whose Type matches the parent
        /// container.
        /// </summary>
        private List<DefaultValueForAttribute> m_defaults = new List<DefaultValueForAttribute>();
        private List<Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute> m_numericSelections = new List<Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute>();
        private List<NumericSelectionAttributeBroker> m_numericSelectionsView = new List<NumericSelectionAttributeBroker>();
        /// <summary>
        /// Starts false and becomes true through a ReadOnlyAttribute or ForceReadOnly.
        /// </summary>
        private bool m_readOnly;
        /// <summary>
        /// Kept apart from m_defaultValue so that a DefaultValueAttribute whose value is null still
        /// counts as a default.
        /// </summary>
        private bool m_hasDefaultValue;
        private object m_defaultValue;
        private string m_category;
        private string m_description;
        private string m_displayname;
        private bool m_browsable = true;
        /// <summary>
        /// The active lend and default value depend on the container's parent and are recomputed by
        /// EvaluateActiveValues.
        /// </summary>
        private Brimerel.MethodEditor.Link.PropertyGrids.LendAttribute m_activeLend;
        private object m_activeDefaultValue;
        private bool m_hasActiveDefaultValue;
        /// <summary>
        /// Starts at -1 and is only stored and returned by Index.
        /// </summary>
        private int m_index = -1;
        /// <summary>
        /// When true, SetValue also pushes the new value to child nodes through Populate.
        /// </summary>
        private bool m_hasPiggybacks = false;
        private NumericCheckAttributeBroker m_numericBroker;
        private ShowIfAttributeBroker m_showIfBroker;
        /// <summary>
        /// Holds an explicit container. When it is null, the Container getter falls back to the
        /// accessor's container.
        /// </summary>
        private object m_container;
        private Source m_source;

        /// <summary>
        /// The base class receives every attribute on the property, inherited ones included, so
        /// base members such as IsBrowsable and Category see them.
        /// </summary>
        internal StandardPropertyDescriptor(PropertyContainer accessor, PropertyInfo info, Source source, object container)
            : base(info.Name, AttributesOf(info).ToArray())
        {
            m_info = info;
            // Accessor and container are set first because PickDefaultAttributes passes
            // Accessor.Toolbox and Container to the brokers it builds.
            Accessor = accessor;
            m_source = source;
            m_container = container;

            // Attributes must be collected before evaluation, since EvaluateActiveValues iterates
            // m_lends and m_defaults.
            PickDefaultAttributes();
            EvaluateActiveValues();

            // Hidden properties skip the editor check, so they may be of any type without an
            // editor.
            if (!IsBrowsable)
                return;

            // A type outside the built-in kinds must declare an EditorAttribute with base type
            // UITypeEditor, or construction fails. The built-in kinds are enum, string, IUiRange,
            // IUiNumberWithUnit, bool, and numeric with a check broker or selections. For example,
            // a Point property with no EditorAttribute throws the first exception, and one with
            // only a TypeConverter editor throws the second.
            if (!IsEnum &&
                !IsString &&
                !IsRange && 
                !IsNumberUnit &&
                !(m_info.PropertyType == typeof(bool)) &&
                !IsValidNumeric)
            {
                if (m_editors.Count == 0)
                    throw new NotSupportedException("No editor is provided for the property " + info.Name);

                if (!m_editors.ContainsKey(typeof(System.Drawing.Design.UITypeEditor)))
                    throw new NotSupportedException("At least an UITypeEditor needs to be provided for the property " + info.Name);
            }
        }

        internal StandardPropertyDescriptor(PropertyContainer accessor, PropertyInfo info, Source source)
            : this(accessor, info, source, null)
        {
        }

        /// <summary>
        /// When no explicit container was set, the getter falls back to Accessor.Container.
        /// </summary>
        public object Container
        {
            get
            {
                return m_container ?? Accessor.Container;
            }
            // Rebuilds the numeric-check and show-if brokers and re-evaluates the active lend and
            // default, because all of them depend on the container. Setting null makes the getter
            // fall back to Accessor.Container.
            set
            {
                m_container = value;
                NumericCheckAttribute nc = Get<NumericCheckAttribute>();
                if (nc != null)
                    m_numericBroker = new NumericCheckAttributeBroker(Accessor.Toolbox, nc, this);

                ShowIfAttribute shifAt = Get<ShowIfAttribute>();
                // The broker receives the getter's result, so it sees the fallback container when
                // value is null.
                if (shifAt != null)
                    m_showIfBroker = new ShowIfAttributeBroker(shifAt, Container);

                EvaluateActiveValues();
            }
        }

        public int Index
        {
            get
            {
                return m_index;
            }
            set
            {
                m_index = value;
            }
        }

        /// <summary>
        /// Overrides any ReadOnlyAttribute, and nothing in this class clears it again.
        /// </summary>
        public void ForceReadOnly()
        {
            m_readOnly = true;
        }

        /// <summary>
        /// Turns on propagation of set values to child nodes in SetValue, and it cannot be turned
        /// off again.
        /// </summary>
        public void HasPiggybacks()
        {
            m_hasPiggybacks = true;
        }

        public static IEnumerable<Attribute> AttributesOf(PropertyInfo info)
        {
            return AttributesOf<Attribute>(info);
        }

        /// <summary>
        /// Includes inherited attributes and casts each one to T. The Select is deferred, so
        /// reflection runs again each time the result is enumerated.
        /// </summary>
        public static IEnumerable<T> AttributesOf<T>(PropertyInfo info) where T : Attribute
        {
             return info.GetCustomAttributes(typeof(T), true).Select(n => (T)n);
        }

        /// <summary>
        /// Returns the node's Parent. If there is none and the node is an IAction, it returns the
        /// action's CompoundMaster instead. Otherwise it returns null.
        /// </summary>
        internal static IActivityNode AnyParentOf(INode node)
        {
            IActivityNode rr = node.Parent;
            if (rr == null)
            {
                IAction ac = node as IAction;
                if (ac != null)
                    rr = ac.CompoundMaster;
            }

            return rr;
        }

        /// <summary>
        /// Reads the single-value attributes through Get, which takes the first match, then scans
        /// all attributes to collect the repeatable ones. It is called only from the constructor.
        /// </summary>
        private void PickDefaultAttributes()
        {
            ReadOnlyAttribute ro = Get<ReadOnlyAttribute>();
            if (ro != null)
                m_readOnly = ro.IsReadOnly;

            DefaultValueAttribute Def = Get<DefaultValueAttribute>();
            if (Def != null)
            {
                m_hasDefaultValue = true;
                m_defaultValue = Def.Value;
            }

            BrowsableAttribute brows = Get<BrowsableAttribute>();
            if (brows != null)
                m_browsable = brows.Browsable;

            CategoryAttribute cat = Get<CategoryAttribute>();
            if (cat != null)
                m_category = cat.Category;

            DescriptionAttribute desc = Get<DescriptionAttribute>();
            if (desc != null)
                m_description = desc.Description;

            DisplayNameAttribute dispName = Get<DisplayNameAttribute>();
            if (dispName != null)
                m_displayname = dispName.DisplayName;

            NumericCheckAttribute nc = Get<NumericCheckAttribute>();
            if (nc != null)
                m_numericBroker = new NumericCheckAttributeBroker(Accessor.Toolbox, nc, this);

            ShowIfAttribute shifAt = Get<ShowIfAttribute>();
            if (shifAt != null)
                m_showIfBroker = new ShowIfAttributeBroker(shifAt, Container);

            foreach (Attribute att in AttributesOf(m_info))
            {
                EditorAttribute editor = att as EditorAttribute;
                if (editor != null)
                    m_editors[Type.GetType(editor.EditorBaseTypeName)] = Type.GetType(editor.EditorTypeName);

                DefaultValueForAttribute defAttr = att as DefaultValueForAttribute;
                if (defAttr != null)
                    m_defaults.Add(defAttr);

                Brimerel.MethodEditor.Link.PropertyGrids.LendAttribute lend = att as Brimerel.MethodEditor.Link.PropertyGrids.LendAttribute;
                if (lend != null)
                    m_lends.Add(lend);

                Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute nsAt = att as Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute;
                // Goes through the NumericSelections property, which returns m_numericSelections.
                if (nsAt != null)
                    NumericSelections.Add(nsAt);
            }
        }

        /// <summary>
        /// Finds the parent container of the node that owns Container. It then picks the first
        /// LendAttribute and the first DefaultValueForAttribute whose Type equals the parent's type
        /// or is an interface the parent implements. Both results are cleared first, so they stay
        /// unset when there is no parent.
        /// </summary>
        private void EvaluateActiveValues()
        {
            m_activeLend = null;
            m_hasActiveDefaultValue = false;

            IParentNode localContainer = Container as IParentNode;

            // Without a node there is no parent to match, so nothing becomes active.
            if (localContainer == null || localContainer.Node == null)
                return;

            object parent = null;

            INode localNode = localContainer.Node as INode;
            IPropertyLinkHelper localPropertyHelper = localContainer.Node as IPropertyLinkHelper;

            // The container must be the node's own PropertyContent, and the parent's
            // PropertyContent must belong to the parent in the same way. Containers that are not
            // owned this way are not treated as a parent.
            if (localNode != null && localNode.PropertyContent == localContainer)
            {
                IActivityNode parentNode = AnyParentOf(localNode);

                if (parentNode != null)
                {
                    IParentNode container = parentNode.PropertyContent;
                    if (container != null)
                    {
                        INode cn = container.Node as INode;
                        if (cn != null && cn.PropertyContent == container)
                        {
                            parent = parentNode.PropertyContent;
                        }
                    }
                }
            }

            // Link helpers are tried only when the node path found no parent, and the same
            // ownership check applies to their Parent.
            if (localPropertyHelper != null && localPropertyHelper.PropertyContent == localContainer && parent == null)
            {
                IPropertyLinkHelper parentProper = localPropertyHelper.Parent;
                if (parentProper != null)
                {
                    IParentNode container = parentProper.PropertyContent;
                    if (container != null)
                    {
                        IPropertyLinkHelper cn = container.Node as IPropertyLinkHelper;
                        if (cn != null && cn.PropertyContent == container)
                        {
                            parent = parentProper.PropertyContent;
                        }
                    }
                }
            }

            if (parent == null)
                return;

            Type parentType = parent.GetType();

            foreach (Brimerel.MethodEditor.Link.PropertyGrids.LendAttribute lend in m_lends)
            {
                Type t = lend.Type;
                // An interface Type matches any parent that implements it, while a class Type
                // matches only that exact class. For example, a lend typed as a base class does
                // not match a parent of a derived class.
                if (t == parentType || (t.IsInterface && t.IsInstanceOfType(parent)))
                {
                    m_activeLend = lend;
                    break;
                }
            }

            foreach (DefaultValueForAttribute def in m_defaults)
            {
                Type t = def.Type;
                if (t == parentType || (t.IsInterface && t.IsInstanceOfType(parent)))
                {
                    // An indirect default names a property on Container, and that property's
                    // current value becomes the default. If the name is not found, the search
                    // stops with no active default. If the getter throws, the method returns with
                    // none set.
                    if (def.Indirect)
                    {
                        string pp = def.Value.ToString();
                        PropertyInfo info = Container.GetType().GetProperty(pp, PropertyBindings);
                        if (info == null)
                            break;

                        try
                        {
                            m_activeDefaultValue = info.GetValue(Container, null);
                            m_hasActiveDefaultValue = true;
                            return;
                        }
                        catch
                        {
                            return;
                        }
                    }
                    else
                    {
                        // A direct value is used as declared, and the first matching attribute
                        // ends the search.
                        m_activeDefaultValue = def.Value;
                        m_hasActiveDefaultValue = true;
                        break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Find theAttribute of type T if it exists on the property that we're currently proxying
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T Get<T>() where T : Attribute
        {
            // Counting and then taking First enumerates the deferred query twice, so
            // GetCustomAttributes runs twice. For attributes that may appear more than once, use
            // AttributesOf instead.
            IEnumerable<T> attribs = AttributesOf<T>(Info);
            if (attribs.Count() == 0)
                return null;

            return attribs.First();
        }

        /// <summary>
        /// Works like Get&lt;T&gt; for an attribute type known only at run time, and returns null
        /// when there is none.
        /// </summary>
        public Attribute Get(Type t)
        {
            IEnumerable<Attribute> attribs = Info.GetCustomAttributes(t, true).Select(n => (Attribute)n);
            if (attribs.Count() == 0)
                return null;

            return attribs.First();
        }

        internal Brimerel.MethodEditor.Link.PropertyGrids.LendAttribute ActiveLending
        {
            get
            {
                return m_activeLend;
            }
        }

        internal bool ParentCollect
        {
            get
            {
                // True only when a lend is active and its ParentCollect flag is set.
                return ActiveLending != null && ActiveLending.ParentCollect == true;
            }
        }

        internal object HasActiveDefaultValue
        {
            get
            {
                // Reports whether EvaluateActiveValues found a matching default. The bool is
                // returned boxed as object.
                return m_hasActiveDefaultValue;
            }
        }

        internal object ActiveDefaultValue
        {
            get
            {
                // The context-dependent default takes priority over DefaultValueAttribute. With
                // neither, m_defaultValue is still null and is returned.
                if (m_hasActiveDefaultValue)
                    return m_activeDefaultValue;
                return m_defaultValue;
            }
        }

        internal Source Source
        {
            get
            {
                return m_source;
            }
        }

        internal PropertyContainer Accessor
        {
            get
            {
                return m_accessor;
            }
            // Set only once, by the constructor.
            private set
            {
                m_accessor = value;
            }
        }

        #region Checking special properties

        internal bool IsEnum
        {
            get
            {
                return m_info.PropertyType.IsEnum;
            }
        }

        internal bool IsString
        {
            get
            {
                return m_info.PropertyType == typeof(String);
            }
        }

        internal bool IsRange
        {
            get
            {
                return typeof(IUiRange).IsAssignableFrom(m_info.PropertyType);
            }
        }

        internal bool IsNumberUnit
        {
            get
            {
                return typeof(IUiNumberWithUnit).IsAssignableFrom(m_info.PropertyType);
            }
        }

        /// <summary>
        /// Only these exact types match, so sbyte, char and enums are not treated as numeric.
        /// </summary>
        private bool IsNumericType(Type t)
        {
            return
                   t == typeof(decimal) ||
                   t == typeof(long) ||
                   t == typeof(ulong) ||
                   t == typeof(int) ||
                   t == typeof(uint) ||
                   t == typeof(float) ||
                   t == typeof(double) ||
                   t == typeof(short) ||
                   t == typeof(ushort) ||
                   t == typeof(byte);
        }

        /// <summary>
        /// Reference types are rejected first. For a non-nullable struct that is not numeric,
        /// GetUnderlyingType returns null and IsNumericType(null) is false. For example, int?
        /// passes through the second check, while bool fails both.
        /// </summary>
        private bool IsNumericOrNullableNumericType(Type t)
        {
            var isValueType = t.IsValueType;
            if (isValueType == false)
                return false;
            var tt = t;
            if (IsNumericType(tt))
                return true;
            var ntt = Nullable.GetUnderlyingType(tt);

            return IsNumericType(ntt);
        }

        internal bool IsNumeric
        {
            get
            {
                return IsNumericOrNullableNumericType(m_info.PropertyType);
            }
        }

        internal List<Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute> NumericSelections
        {
            get
            {
                return m_numericSelections;
            }
        }

        internal NumericCheckAttributeBroker NumericBroker
        {
            get
            {
                return m_numericBroker;
            }
        }

        /// <summary>
        /// Uses the same type test as IsNumericOrNullableNumericType, but is true only when at
        /// least one NumericSelectionAttribute is declared. A plain int without selections is
        /// therefore not a numeric selection.
        /// </summary>
        private bool IsNumericSelectionOrNullableNumericSelectionType(Type t)
        {
            var isValueType = t.IsValueType;
            if (isValueType == false)
                return false;

            if (NumericSelections.Count <= 0)
                return false;

            var tt = t;
            if (IsNumericType(tt))
                return true;
            var ntt = Nullable.GetUnderlyingType(tt);
            return IsNumericType(ntt);

        }

        internal bool IsNumericSelection
        {
            get
            {
                return IsNumericSelectionOrNullableNumericSelectionType(m_info.PropertyType);
            }
        }

        /// <summary>
        /// A numeric property counts as handled by the built-in editors only with a
        /// NumericCheckAttribute, which gives it a broker, or with selection attributes. This
        /// result feeds the constructor's editor requirement. For example, an int with neither
        /// needs an EditorAttribute.
        /// </summary>
        internal bool IsValidNumeric
        {
            get
            {
                if (IsNumeric && NumericBroker != null)
                    return true;

                if (IsNumericSelection)
                    return true;

                return false;
            }
        }

        #endregion

        #region PropertyDescriptor Overrides

        public override TypeConverter Converter
        {
            get
            {
                // Only support the standard type converter to be overriden.
                Type converterType = null;
                // If building the declared converter throws, the exception is swallowed and the
                // type-based choice below applies instead.
                if (m_editors.TryGetValue(typeof(TypeConverter), out converterType))
                {
                    try
                    {
                        BindingFlags invokation;
                        object[] prms = GetEditorInvocationParameters(converterType, out invokation);
                        return (TypeConverter)Activator.CreateInstance(converterType,
                         invokation, null, prms, null);
                    }
                    catch
                    {
                    }                    
                }

                // The checks run in order, so strings and enums never reach the numeric branches.
                if (IsString)
                    return new SingleLineTextConverter();

                if (IsEnum)
                    return new EnumTypeConverter(this);

                
                // NOTE: This is very wrong, because a Numeric Selection should also be Numeric possibly
                if (IsNumeric &&
                   NumericBroker != null &&
                   IsNumericSelection)
                   return new NumericTypeConverter(this);

                // NOTE: This is very wrong, because a Numeric Selection should also be Numeric possibly
                if (IsNumericSelection)
                    return new NumericSelectionTypeConverter(this);

                // A numeric property with selections returned earlier, so this branch handles
                // numeric properties without selections, with or without a broker.
                if (IsNumeric)
                    return new NumericTypeConverter(this); 

                if (IsRange)
                    return new RangeTypeConverter(this);

                if (IsNumberUnit)
                    return new NumberUnitConverter(this);

                // bool and any other unhandled type get null rather than the base converter.
                return null;
            }
        }

        /// <summary>
        /// This function will query the data context and find a constructor that can consume either 
        /// a data context or a prop info. 
        /// e.g. 
        /// class EnumUiEditor : UITypeEditor
        /// {
        ///     public ProxyOfAccessor(ProxyOfAccessor context)
        ///     public ProxyOfAccessor(PropertyInfo info)
        /// }
        /// 
        /// \param editor the editor type
        /// \param flags [out] the used binding flags
        /// \return the array of invokation parameters
        /// </summary>
        private object[] GetEditorInvocationParameters(Type editor, out BindingFlags flags)
        {
            object[] objects = null;
            // Holds the score of the best constructor so far. A candidate replaces it only with a
            // strictly higher score, so among equal scores the first constructor found wins.
            // Scores are 0 for no arguments, 1 for PropertyInfo, 2 for assignable from this type,
            // 5 for exactly this type, and 3 or 7 for two-argument forms.
            int rated = -1;

            // determine whether we are in the private or public domain
            Assembly ba = this.GetType().Assembly;

            // find the best constructor that matches the parameters
            flags = BindingFlags.Default;
            foreach (ConstructorInfo ci in editor.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                BindingFlags bf = BindingFlags.Instance | BindingFlags.Public;
                // Skips constructors that are neither public nor exactly internal, such as
                // protected or private ones.
                if (!ci.IsAssembly && !ci.IsPublic || ci.IsAbstract)
                    continue;

				// check assembly checking
				if (ci.IsAssembly && !ci.IsPublic)
				{
					// Internal constructors are used only when the editor lives in the assembly of
					// this descriptor's runtime type, and they then need NonPublic binding.
					if (!ba.Equals(editor.Assembly))
						continue;
					bf = BindingFlags.Instance | BindingFlags.NonPublic;
				}

                ParameterInfo[] parameters = ci.GetParameters();
                if (parameters.Length == 0)
                {
                    if (rated < 0)
                    {
                        objects = new object[0];
                        flags = bf;
                        rated = 0;
                    }
                }
                else if (parameters.Length == 1)
                {
                    // can have the this pointer
                    if (parameters[0].ParameterType == this.GetType() && rated < 5)
                    {
                        objects = new object[] { this };
                        flags = bf;
                        rated = 5;
                    }

                    // can cast to our type
                    if (parameters[0].ParameterType.IsAssignableFrom(this.GetType()) && rated < 2)
                    {
                        objects = new object[] { this };
                        flags = bf;
                        rated = 2;
                    }

                    // can cast to a property descriptor
                    if (parameters[0].ParameterType.IsAssignableFrom(typeof(PropertyInfo)) && rated < 1)
                    {
                        objects = new object[] { m_info };
                        flags = bf;
                        rated = 1;
                    }
                }
                else if (parameters.Length == 2)
                {
                    // can have this pointer and this property pointer
                    if (parameters[0].ParameterType == this.GetType() &&
                        parameters[1].ParameterType.IsAssignableFrom(typeof(PropertyInfo))
                        && rated < 7)
                    {
                        objects = new object[] { this, m_info };
                        flags = bf;
                        rated = 7;
                    }

                    // can have the this pointer
                    if (parameters[1].ParameterType == this.GetType() &&
                        parameters[0].ParameterType.IsAssignableFrom(typeof(PropertyInfo))
                        && rated < 7)
                    {
                        objects = new object[] { m_info, this };
                        flags = bf;
                        rated = 7;
                    }

                    // can cast to our type
                    if (parameters[0].ParameterType.IsAssignableFrom(this.GetType()) &&
                        parameters[1].ParameterType.IsAssignableFrom(typeof(PropertyInfo))
                        && rated < 3)
                    {
                        objects = new object[] { this, m_info };
                        flags = bf;
                        rated = 3;
                    }

                    // can cast to a property descriptor
                    if (parameters[1].ParameterType.IsAssignableFrom(this.GetType()) &&
                        parameters[0].ParameterType.IsAssignableFrom(typeof(PropertyInfo))
                        && rated < 3)
                    {
                        objects = new object[] { m_info, this };
                        flags = bf;
                        rated = 3;
                    }
                }
            }

            // Returns null when no constructor qualified, and flags then stay Default.
            return objects;
        }

        public override object GetEditor(Type editorBaseType)
        {
            // get the editor type that is provided, if we have one
            Type editorType = null;
            // Without a declared editor, built-in editors are offered when the requested base type
            // can hold a UITypeEditor, so requesting object also qualifies. Strings go straight to
            // the base lookup, and selections are checked before plain numeric.
            if (!m_editors.TryGetValue(editorBaseType, out editorType))
            {
                if (IsString)
                    return base.GetEditor(editorBaseType);

                if (IsEnum)
                {
                    if (editorBaseType.IsAssignableFrom(typeof(System.Drawing.Design.UITypeEditor)))
                        return new EnumTypeEditor(this);
                }

                if (IsNumericSelection)
                {
                    if (editorBaseType.IsAssignableFrom(typeof(System.Drawing.Design.UITypeEditor)))
                        return new NumericSelectionTypeEditor(this);
                }

                if (IsNumeric)
                {
                    if (editorBaseType.IsAssignableFrom(typeof(System.Drawing.Design.UITypeEditor)))
                        return new NumericTypeEditor(this);
                }

                if (IsRange)
                {
                    if (editorBaseType.IsAssignableFrom(typeof(System.Drawing.Design.UITypeEditor)))
                        return new RangeTypeEditor(this);
                }

                if (IsNumberUnit)
                {
                    if (editorBaseType.IsAssignableFrom(typeof(System.Drawing.Design.UITypeEditor)))
                        return new NumberUnitEditor(this);
                }

                return base.GetEditor(editorBaseType);
            }

            BindingFlags invokation;
            // A declared editor for the requested base type is built with the best-matching
            // constructor arguments.
            object[] prms = GetEditorInvocationParameters(editorType, out invokation);
            return Activator.CreateInstance(editorType, invokation, null, prms, null);
        }

        public override string Category
        {
            // m_category comes from a CategoryAttribute or from SetCategory.
            get { return m_category ?? BaseCategory; }
        }

        public string BaseCategory
        {
            // Falls back to "Misc" when the base category is null.
            get { return base.Category ?? "Misc"; }
        }

        public void SetCategory(string category)
        {
            // Passing null makes Category fall back to BaseCategory again.
            m_category = category;
        }

        public override string Description
        {
            get
            {
                try
                {
                    // A dotted name is split at the last dot. The part before it names a type
                    // searched in every loaded assembly, and the part after it names a static,
                    // non-indexed string property read without an instance. A name with no dot, or
                    // whose only dot comes first, is read as an instance property of Container.
                    IndirectDescriptionAttribute iDAttribute = Get<IndirectDescriptionAttribute>();
                    if (iDAttribute != null)
                    {
                        PropertyInfo inf;
                        string fromPropertyName = iDAttribute.PropertyName;

                        int lastPoint = fromPropertyName.LastIndexOf('.');
                        if (lastPoint > 0)
                        {
                            String typeP = fromPropertyName.Substring(0, lastPoint);

                            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                            {
                                Type tt = a.GetType(typeP, false);
                                if (tt != null)
                                {
                                    var propName = fromPropertyName.Substring(lastPoint + 1);
                                    inf = tt.GetProperty(propName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetProperty, null, typeof(String), new Type[0], null);

                                    if (inf != null)
                                    {
                                        return (String)inf.GetValue(null, null);
                                    }
                                }
                            }
                        }
                        else
                        {
                            Type t = Container.GetType();
                            if (t != null)
                            {
                                inf = t.GetProperty(fromPropertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy | BindingFlags.GetProperty, null, typeof(String), new Type[0], null);

                                if (inf != null)
                                {
                                    return (String)inf.GetValue(Container, null);
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
                // Reached on any failure or no match, in which case DescriptionAttribute and then
                // the base description are used.
                return m_description ?? base.Description;
            }
        }

        public override string DisplayName
        {
            get
            {
                return m_displayname ?? base.DisplayName;
            }
        }

        public override bool IsBrowsable
        {
            get
            {
                // A non-numeric property with selections is hidden when every selection has an If
                // condition and building the selection converter gives no items or throws. For
                // example, if both selections carry conditions that leave zero items, the property
                // disappears. One unconditional selection keeps it visible.
                if (!IsNumeric && NumericSelections != null && NumericSelections.Count > 0)
                {
                    bool okay = false;
                    foreach (var x in NumericSelections)
                    {
                        if (string.IsNullOrEmpty(x.If))
                            okay = true;
                    }

                    if (!okay)
                    {
                        try
                        {
                            NumericSelectionTypeConverter numSelConv = new NumericSelectionTypeConverter(this);
                            if (numSelConv.Items.Length == 0)
                                return false;
                        }
                        catch
                        {
                            return false;
                        }
                    }
                }

                // A show-if broker reporting invisible also hides the property. Otherwise the base
                // browsable setting decides.
                if (m_showIfBroker != null && !m_showIfBroker.Visible)
                    return false;

                return base.IsBrowsable;
            }
        }

        public override bool CanResetValue(object component)
        {
            // With no default of either kind, there is nothing to reset to.
            if (!m_hasDefaultValue && !m_hasActiveDefaultValue)
                return false;

            // A reset is possible only while the current value differs from the default.
            return !object.Equals(ActiveDefaultValue, GetValue(component));
        }

        public override Type ComponentType
        {
            // Returns the runtime type of the PropertyContainer accessor, not of Container.
            get { return Accessor.GetType(); }
        }

        public object Value
        {
            get
            {
                // Passes null as the component, since GetValue and SetValue read and write
                // Container rather than the component.
                return GetValue(null);
            }
            set
            {
                SetValue(null, value);
            }
        }

        public override object GetValue(object component)
        {
            object ret = null;

            try
            {
                // Reads from Container whatever component is passed, and a throwing getter yields
                // null.
                ret = m_info.GetValue(Container, null);
            }
            catch
            {
            }
            return ret;
        }

        public override bool IsReadOnly
        {
            get { return m_readOnly; }
        }

        public override Type PropertyType
        {
            get { return m_info.PropertyType; }
        }

        public PropertyInfo Info
        {
            get
            {
                return m_info;
            }
        }

        public override void ResetValue(object component)
        {
            if (m_hasDefaultValue || m_hasActiveDefaultValue)
            {
                // Goes through SetValue, so piggyback propagation and the show-if refresh happen
                // just as for a normal edit.
                SetValue(component, ActiveDefaultValue);
            }
        }

        private void PopulateValue(object container, PropertyInfo info, object value)
        {
            // A null info, as in the root call from SetValue, skips the write.
            if (info != null)
                info.SetValue(container, value, null);
        }

        /// <summary>
        /// Populate any node or link helper in a parent-child manner.
        /// </summary>
        /// <param name="container">the current parent</param>
        /// <param name="processed">the set of parents already processed</param>
        /// <param name="value">the new value to assign to all children</param>
        private void Populate(object container, PropertyInfo info, HashSet<object> processed, object value)
        {
            IParentNode objectContainer = container as IParentNode;
            if (objectContainer == null)
                return;

            // The processed set stops a container from being visited twice, which ends cycles and
            // repeated writes when nodes are reachable by several paths.
            if (!processed.Add(container))
                return;

            INode node = objectContainer.Node as INode;
            IPropertyLinkHelper propertyHelper = objectContainer.Node as IPropertyLinkHelper;

            // For a node that owns this container, compound children are visited first, then
            // action or activity children, then leaves, and the value is written last.
            if (node != null && node.PropertyContent == container)
            {
                IActivityNode localNode = objectContainer.Node as IActivityNode;
                IAction cNode = objectContainer.Node as IAction;
                ICompoundMaster cMaster = objectContainer.Node as ICompoundMaster;

                if (cMaster != null)
                    PopulateList(container, cMaster.CompoundChildren, processed, value);

                // An action's Children replace the activity Children, so an IAction that is also
                // an IActivityNode visits only its action list.
                if (cNode != null)
                    PopulateList(container, cNode.Children, processed, value);
                else
                {
                    if (localNode != null)
                        PopulateList(container, localNode.Children, processed, value);
                }

                if (localNode != null)
                    PopulateList(container, localNode.Leaves, processed, value);

                    // The root call passes a null info, so the root container, already written by
                    // SetValue, is not written again.
                    PopulateValue(container, info, value);
            }

            if (propertyHelper != null && propertyHelper.PropertyContent == container)
            {
                // Link helpers forward the value to their Children and then set their own value.
                PopulateList(container, propertyHelper.Children, processed, value);
                PopulateValue(container, info, value);
            }
        }

        private void PopulateList(object parent, IEnumerable<IAction> list, HashSet<object> processed, object value)
        {
            // Casts each action to IActivityNode so that it follows the same rules as activity
            // children.
            PopulateList(parent, list.Select(n => (IActivityNode)n), processed, value);
        }

        private void PopulateList(object parent, IEnumerable<IActivityNode> list, HashSet<object> processed, object value)
        {
            Type parentType = parent.GetType();

            // A child is followed only if it owns its PropertyContent and that content has a
            // property of the same name. That property must also carry a LendAttribute whose Type
            // matches the parent container exactly or as an implemented interface. Otherwise the
            // child and its subtree keep their values.
            foreach (IActivityNode child in list)
            {
                IParentNode cc = ((INode)child).PropertyContent;

                if (cc == null || cc.Node != child)
                    continue;

                // Looked up by this descriptor's property name, so the value is copied by name,
                // not by the declaring type.
                PropertyInfo ccPropInfo = cc.GetType().GetProperty(m_info.Name, PropertyBindings);
                if (ccPropInfo == null)
                    continue;

                // Find overrides for this type...
                IEnumerable<Brimerel.MethodEditor.Link.PropertyGrids.LendAttribute> ndefs = AttributesOf<Brimerel.MethodEditor.Link.PropertyGrids.LendAttribute>(ccPropInfo);

                foreach (Brimerel.MethodEditor.Link.PropertyGrids.LendAttribute nDef in ndefs)
                {
                    Type t = nDef.Type;
                    if (t == parentType || (t.IsInterface && t.IsInstanceOfType(parent)))
                    {
                        Populate(((INode)child).PropertyContent, ccPropInfo, processed, value);
                        break;
                    }
                }
            }
        }

        private void PopulateList(object parent, IEnumerable<INode> list, HashSet<object> processed, object value)
        {
            // all the nodes
            Type parentType = parent.GetType();

            // Follows the same rules as the activity-node overload, applied to plain nodes.
            foreach (INode child in list)
            {
                IParentNode cc = child.PropertyContent;

                if (cc.Node != child)
                    continue;

                PropertyInfo ccPropInfo = cc.GetType().GetProperty(m_info.Name, PropertyBindings);
                if (ccPropInfo == null)
                    continue;

                // Find overrides for this type...
                IEnumerable<Brimerel.MethodEditor.Link.PropertyGrids.LendAttribute> ndefs = AttributesOf<Brimerel.MethodEditor.Link.PropertyGrids.LendAttribute>(ccPropInfo);

                foreach (Brimerel.MethodEditor.Link.PropertyGrids.LendAttribute nDef in ndefs)
                {
                    Type t = nDef.Type;
                    if (t == parentType || (t.IsInterface && t.IsInstanceOfType(parent)))
                    {
                        Populate(child.PropertyContent, ccPropInfo, processed, value);
                        break;
                    }
                }
            }
        }

        private void PopulateList(object parent, IEnumerable<IPropertyLinkHelper> list, HashSet<object> processed, object value)
        {
            Type parentType = parent.GetType();
            // Follows the same rules for link helpers, except that a missing property breaks into
            // an attached debugger before the child is skipped.
            foreach (IPropertyLinkHelper child in list)
            {
                IParentNode cc = child.PropertyContent;

                if (cc == null || cc.Node != child)
                    continue;

                PropertyInfo ccPropInfo = cc.GetType().GetProperty(m_info.Name, PropertyBindings);
                if (ccPropInfo == null)
                {
                    if (Debugger.IsAttached)
                        Debugger.Break();
                    // That's bad
                    continue;
                }

                // Find overrides for this type...
                IEnumerable<Brimerel.MethodEditor.Link.PropertyGrids.LendAttribute> ndefs = AttributesOf<Brimerel.MethodEditor.Link.PropertyGrids.LendAttribute>(ccPropInfo);

                foreach (Brimerel.MethodEditor.Link.PropertyGrids.LendAttribute nDef in ndefs)
                {
                    Type t = nDef.Type;
                    if (t == parentType || (t.IsInterface && t.IsInstanceOfType(parent)))
                    {
                        Populate(child.PropertyContent, ccPropInfo, processed, value);
                        break;
                    }
                }
            }
        }

        public override void SetValue(object component, object value)
        {
            try
            {
                // Visibility is sampled before the write so that a change that hides a show-if
                // property can be detected afterwards.
                bool vis = m_showIfBroker != null && m_showIfBroker.Visible;
                m_info.SetValue(Container, value, null);

                if (m_hasPiggybacks)
                {
                    HashSet<Object> processed = new HashSet<object>();
                    // Propagation starts from Accessor.Container, which may differ from an
                    // explicitly set Container.
                    Populate(Accessor.Container, null, processed, value);
                }

                // Only a change from visible to hidden requests the delayed refresh, not the
                // reverse. Exceptions in this method are swallowed, and writes made before a
                // failure stay in place.
                if (vis && !m_showIfBroker.Visible)
                    Accessor.RaiseRequiresDelayedRefresh();
            }
            catch
            {
            }
        }

        public override bool ShouldSerializeValue(object component)
        {
            // actually there are, but as they do not get linked with the LinkContainer
            // there is actually no point in the cloning attributes...
            return false;
        }

        #endregion
    }
}
