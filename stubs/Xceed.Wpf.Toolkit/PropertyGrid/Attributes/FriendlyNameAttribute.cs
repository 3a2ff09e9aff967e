// Stand-in for the Xceed.Wpf.Toolkit package, which the package registry here does not serve:
// only the members that Machinations uses, written from its callers.
using System;

namespace Xceed.Wpf.Toolkit.PropertyGrid.Attributes
{
    /// <summary>The name under which a property is shown to the user.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class FriendlyNameAttribute : Attribute
    {
        public string Name { get; }

        public FriendlyNameAttribute(string name)
        {
            Name = name;
        }
    }
}
