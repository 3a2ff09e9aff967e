/*
 * Graph node with no node class whose GenerateXml always throws NotImplementedException, so saving
 * a graph that contains it fails at that point.
 */
using System;

namespace Machinations.FromFlash.graph
{
    public class CompatibilityNode : GraphNode
    {
        public override NodeClass NodeClass => NodeClass.None;

        public override System.Xml.XmlElement GenerateXml(System.Xml.XmlDocument document,
            System.Xml.XmlElement element = null)
        {
            throw new NotImplementedException("Nemel by se ukladat");
        }
    }
}
