/*
 * Contract for objects that expose a sequence of SimlinkView items.
 */
using System.Collections.Generic;

namespace Machinations.GUI
{
    public interface ILinkableObject
    {
        IEnumerable<SimlinkView> SimlinkViews { get; }
    }
}
