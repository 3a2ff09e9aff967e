using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using Machinations.FromFlash.graph;
using Machinations.FromFlash.machinations.model;

namespace Machinations.UserComponents
{
   
    /// <summary>
    /// Shared base for user-component instances placed in an outer graph (m_graph). It holds the
    /// geometry, color and outer in/outs, reads and writes the XML attributes, and moves the
    /// internal elements in and out of the outer graph when zipping and unzipping.
    /// </summary>
    public abstract class UcInstanceBase : GraphElement, IUserComponentInstance
    {
        protected string m_name;
        protected Point m_position;
        protected int m_radius;

        /// <summary>
        /// Outer in/outs are added to the outer graph while the component is zipped and removed
        /// from it while it is unzipped.
        /// </summary>
        protected readonly List<OuterInOut> m_outerInOuts;
        /// <summary>
        /// Merged in/outs pair an inner in/out with the outer in/out of the same number. The list
        /// is filled on unzip and cleared on zip.
        /// </summary>
        protected readonly List<IInOut> m_inOuts;

        private Color m_color;
        private Color m_innerColor;

        /// <summary>
        /// A new instance starts zipped.
        /// </summary>
        protected bool m_zip;

        /// <summary>
        /// Copy of the internal element list taken at unzip time. It is null while zipped.
        /// </summary>
        private List<GraphElement> m_unzippedElements;

        public abstract UserComponentGraph InternalGraph { get; }

        public abstract int CurrentCard { get; set; }

        public abstract IEnumerable<GraphElement> PresentedElements { get; }

        public abstract int InstanceNumber { get; }

        public abstract UserComponentType Type { get; }

        protected abstract IEnumerable<InnerInOut> MyInnerInOuts { get; }

        public abstract void AddLoadedOuterInOut(OuterInOut inOut);

        public abstract IUserComponentSchema GetUcScheme();

        public abstract bool IsSimilar(IUserComponentInstance model);

        public abstract void UpdateOuters();

        public abstract void AppendToGraph(Graph graph);

        /// <summary>
        /// constructor for UI purposes
        /// </summary>
        protected UcInstanceBase()
        {
            m_inOuts = new List<IInOut>();
            m_outerInOuts = new List<OuterInOut>();
            m_zip = true;
            // Default radius; ReadXml overwrites it.
            m_radius = 80;

            m_color = ColorsUtils.InitColor;
        }

        public string Name
        {
            get => m_name;
            set => m_name = value;
        }

        public Point Position
        {
            get => m_position;
            set => m_position = value;
        }

        public int Radius
        {
            get => m_radius;
            set
            {
                m_radius = value;
                // Only Radius raises ComponentChanged. Name, Position and Color change silently.
                ComponentChanged?.Invoke();
            }
        }

        public Color Color
        {
            get => m_color;
            set => m_color = value;
        }

        public Action ComponentChanged { get; set; }

        public IEnumerable<OuterInOut> OuterInOuts => m_outerInOuts;

        public IEnumerable<MachinationsNode> ClickableNodes => PresentedElements.OfType<MachinationsNode>().Where(n => n.ActivationMode ==  ActivationMode.Interactive);

        bool IUserComponentInstance.IsZipped()
        {
            return m_zip;
        }

        public bool IsZipped => m_zip;
        
        /// <summary>
        /// Only state connections may end at a component. Any other connection class throws.
        /// </summary>
        public override void AddInput(MachinationsConnection connection)
        {
            switch (connection.ConnectionClass)
            {
                case ConnectionClass.StateConnection:
                    base.AddInput(connection);
                    break;

                default:
                    throw new NotImplementedException("Neni jasny co by měla tato hrana dělat");
            }
        }

        public override Point GetPosition()
        {
            return Position;
        }

        public override void CopyShift()
        {
            // Offsets a copy diagonally by 20 units; (100, 50) becomes (120, 70).
            m_position = new Point(m_position.X + 20, m_position.Y + 20);
        }

        public override XmlElement GenerateXml(XmlDocument document, XmlElement element = null)
        {
            element = base.GenerateXml(document, element);
            // Coordinates are written rounded with Math.Round, which rounds halves to even: 12.5
            // is written as 12 and 13.5 as 14.
            element.SetAttribute("x", "" + Math.Round(Position.X));
            element.SetAttribute("y", "" + Math.Round(Position.Y));
            element.SetAttribute("radius", "" + Radius);
            // The color attribute is written only for a non-default color. ReadXml leaves the
            // current color unchanged when the attribute is absent.
            if(m_color != ColorsUtils.InitColor) element.SetAttribute("color", ColorsUtils.ToNiceString(m_color));

            return element;
        }

        public override void ReadXml(XmlElement element)
        {
            base.ReadXml(element);
            Name = element.GetAttribute("name");
            // double.Parse uses the current culture, so the file must use that culture's decimal
            // separator.
            double x = double.Parse(element.GetAttribute("x"));
            double y = double.Parse(element.GetAttribute("y"));
            Position = new Point(x, y);
            // This assignment goes through the Radius setter, so reading also raises
            // ComponentChanged.
            Radius = int.Parse(element.GetAttribute("radius"));
            if(element.HasAttribute("color")) m_color = ColorsUtils.GetColorFromString(element.GetAttribute("color"));
        }

        protected void CreateMergedInOuts(IEnumerable<InnerInOut> innerInOuts)
        {
            // ToDictionary throws if two outer in/outs share a number. The indexer below throws if
            // an inner in/out has no outer partner with the same number.
            Dictionary<int, OuterInOut> outs = m_outerInOuts.ToDictionary(o => o.InOutNumber);
            
            foreach (InnerInOut innerInOut in innerInOuts)
            {
                OuterInOut outer = outs[innerInOut.InOutNumber];
                m_inOuts.Add(new MergedInOut(innerInOut, outer));
            }
        }

        /// <summary>
        /// Already-zipped instances are left alone. The flag is set before ZipOrUnzip because that
        /// method reads it to choose the direction.
        /// </summary>
        public void Zip()
        {
            if(m_zip)
                return;
            m_zip = true;
            m_unzippedElements = null;
            ZipOrUnzip();
            
            // Nested components are zipped last to first.
            if (InternalGraph.UserComponents != null)
            {
                for (int i = InternalGraph.UserComponents.Count - 1; i >= 0; i--)
                {
                    InternalGraph.UserComponents[i].Zip();
                }    
            }
            
            // The merged in/outs are cleared only after ZipOrUnzip has processed their connections
            // for the zipped state.
            m_inOuts.Clear();

            // Any inhibition left on internal elements is lifted once they are hidden again.
            InternalGraph.Elements.ForEach(e => e.Inhibited = false);

        }

        public void UnZip()
        {
            
            // The snapshot of internal elements is taken before nested components unzip. Merged
            // in/outs are built before ZipOrUnzip, which needs them.
            if(!m_zip) return;
            m_zip = false;
            m_unzippedElements = new List<GraphElement>(InternalGraph.Elements);
            InternalGraph.UserComponents.ForEach(uc => uc.UnZip());
            CreateMergedInOuts(MyInnerInOuts);
            
            ZipOrUnzip();

            // A non-default instance color is applied to every presented node and connection. It
            // is also applied to the connections merged through each in/out.
            if (m_color != ColorsUtils.InitColor)
            {
                foreach (GraphElement graphElement in PresentedElements)
                {
                   if(graphElement is MachinationsNode) ((MachinationsNode) graphElement).Color = m_color;

                   if (graphElement is MachinationsConnection) ((MachinationsConnection)graphElement).Color = m_color;
                   
                   m_inOuts.ForEach(inOut =>
                                    {
                                        foreach (MachinationsConnection machinationsConnection in inOut.MergedConnections)
                                        {
                                            machinationsConnection.Color = m_color;
                                        }
                                    });
                }
            }
        }

        /// <summary>
        /// The direction comes from m_zip, so callers must set the flag first. Zipping puts outer
        /// in/outs back into the outer graph; unzipping takes them out.
        /// </summary>
        protected void ZipOrUnzip()
        {
            ZipUnzipGraphElements();

            if(m_zip) m_outerInOuts.ForEach(inOut => m_graph.AddElement(inOut));
            else m_outerInOuts.ForEach(inOut => m_graph.RemoveElement(inOut));

            // A NullReferenceException while processing one in/out is shown in a message box that
            // names the in/out and the component, using the card's name for a CardInstance. The
            // remaining in/outs are still processed.
            m_inOuts.ForEach(inAndOut =>
                             {
                                 try
                                 {
                                     inAndOut.ProcessConnections(IsZipped, Graph);
                                 }
                                 catch (NullReferenceException)
                                 {

                                     string name = this is CardInstance ? ((CardInstance) this).Card.Name : Name;
                                     MessageBox.Show(String.Format("při rozbalovani inOutu {0} v komponentě {1} došlo k chybě. Nesprávně zapojená hrana?",
                                         inAndOut.Name, name));
                                 }
                                });
        }

        /// <summary>
        /// The presented elements are materialized with ToList before any graph is modified.
        /// Zipping removes each element from the outer graph and points it back to InternalGraph;
        /// unzipping adds it to the outer graph.
        /// </summary>
        public void ZipUnzipGraphElements()
        {
            PresentedElements.ToList().ForEach(e =>
                                               {
                                                   if (m_zip)
                                                   {
                                                       m_graph.RemoveElement(e);
                                                       e.Graph = InternalGraph;
                                                   }
                                                   else
                                                   {
                                                       m_graph.AddElement(e);
                                                   }
                                               });
        }

        /// <summary>
        /// While zipped, this falls back to the live internal element list.
        /// </summary>
        public List<GraphElement> UnzippedElements => m_unzippedElements ?? InternalGraph.Elements;

    }
}
