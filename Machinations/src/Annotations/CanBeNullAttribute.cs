using System;
// ReSharper disable CheckNamespace because of better understandable namepsaces for the rest of the code

namespace Machinations.Annotations
{
    /// <summary>
    /// Indicates that the value of the marked element could be <c>null</c> sometimes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
                    AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event)]
    public sealed class CanBeNullAttribute : Attribute { }
}
