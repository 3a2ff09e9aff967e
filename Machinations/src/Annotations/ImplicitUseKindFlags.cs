using System;
// ReSharper disable CheckNamespace because of better understandable namepsaces for the rest of the code

namespace Machinations.Annotations
{
    /// <summary>
    /// Default combines Access, Assign and fixed-signature instantiation, which is 7.
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Excludes InstantiatedNoFixedConstructorSignature (8); add it on purpose when needed.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

        /// <summary>
        ///     Only entity marked with attribute considered used.
        /// </summary>
        Access = 1,

        /// <summary>
        ///     Indicates implicit assignment to a member.
        /// </summary>
        Assign = 2,

        /// <summary>
        ///     Indicates implicit instantiation of a type with fixed constructor signature.
        ///     That means any unused constructor parameters won't be reported as such.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,

        /// <summary>
        ///     Indicates implicit instantiation of a type.
        /// </summary>
        InstantiatedNoFixedConstructorSignature = 8
    }
}
