// Attributes that name the description and display-name keys of an experiment property, and mark it read-only.
using System;

namespace Brimerel.MethodEditor.MindTheGap
{
  /// <summary>
  /// Names the key under which the description of a property is looked up.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
  public sealed class DescriptionResourceKeyAttribute : Attribute
  {
    private readonly string m_key;

    public DescriptionResourceKeyAttribute(string key)
    {
      m_key = key;
    }

    /// <summary>
    /// The description key.
    /// </summary>
    public string Key
    {
      get { return m_key; }
    }
  }

  /// <summary>
  /// Names the key under which the display name of a property is looked up.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
  public sealed class LocalizedDisplayNameAttribute : Attribute
  {
    private readonly string m_key;

    public LocalizedDisplayNameAttribute(string key)
    {
      m_key = key;
    }

    /// <summary>
    /// The display-name key.
    /// </summary>
    public string Key
    {
      get { return m_key; }
    }
  }

  /// <summary>
  /// Marks a property as read-only for the user; only its presence is tested.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
  public sealed class LocalizedReadOnlyAttribute : Attribute
  {
    public LocalizedReadOnlyAttribute()
    {
    }
  }
}
