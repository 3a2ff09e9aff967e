/*
 * A single-instance user component that also serves as its own schema, so the instance and schema
 * lookups all return this. It owns an internal graph with numbered inner in/outs, keeps matching
 * outer in/outs in step with them, and saves and loads its template as XML in the components
 * directory. The template file name is built from the component's name and creation time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;
using Machinations.FromFlash.graph;
using Machinations.FromFlash.machinations.model;

namespace Machinations.UserComponents
{
    public class UserComponent : UcInstanceBase, IUserComponentSchema
    {
		/// <summary>
		/// The internal graph is created with this component as its owner.
		/// </summary>
		private readonly UserComponentGraph m_internalGraph;

        protected readonly List<InnerInOut> m_innerInOuts;

        /// <summary>
        /// Next free in/out number. It is saved in the template as inOutCounter.
        /// </summary>
        private int m_nextInOutNumber;

        private DateTime m_created;

        public UserComponent()
        {
            m_innerInOuts = new List<InnerInOut>();
            m_internalGraph = new UserComponentGraph(this);
            m_nextInOutNumber = 0;
        }

        /// <summary>
        /// Loads the template file, then reads it like any other template element.
        /// </summary>
        public UserComponent(string fileName):this()
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(fileName);
            XmlElement element = xmlDoc.DocumentElement;

            ReadXmlTemplate(element);
        }

        /// <summary>
        /// konstruktor využívaný při načítání
        /// </summary>
        public UserComponent(XmlElement element)
            : this()
        {
            ReadXmlTemplate(element);
        }
        /// <summary>
        /// konstruktor vyuzivany pri kopirovani
        /// </summary>
        /// <param name="inAndOuts"></param>
        protected UserComponent(List<InnerInOut> inAndOuts)
            : this()
        {

            // The list passed in replaces the empty list made by this(), and each of its in/outs
            // is added to the internal graph.
            m_innerInOuts = inAndOuts;
            inAndOuts.ForEach(inOut => m_internalGraph.AddElement(inOut));
        }

        public int UcId { get; set; }

        /// <summary>
        /// The "hh" format is 12-hour. For example, Name "Mixer" created at 14:07:09 on 5 March
        /// gives "Mixer0305_020709.xml".
        /// </summary>
        public string FileName => NameDate + ".xml";

        public string NameDate => Name + Created.ToString("MMdd_hhmmss");

        public DateTime Created
        {
            get => m_created;
            set => m_created = value;
        }

        public override UserComponentGraph InternalGraph => m_internalGraph;

        /// <summary>
        /// Inner in/outs stay out of what is presented: the arrow itself, the connections attached
        /// to it, and the inputs of those connections.
        /// </summary>
        public override IEnumerable<GraphElement> PresentedElements
        {
            get
            {
                List<GraphElement> hidden = new List<GraphElement>();
                m_innerInOuts.ForEach(inner =>
                {
                    hidden.Add(inner);//skryj sipku
                    hidden.AddRange(inner.InnerConnections);//skryj nasazene hrany na sipce
                    hidden.AddRange(inner.InnerConnections.SelectMany(innerC => innerC.Inputs));//vstupy do inhibitionConnection
                });
                return m_internalGraph.Elements.Except(hidden);
            }
        }

        public override int CurrentCard { get; set; }
        
        public List<IInOut> InAndOuts => m_inOuts;

        public IEnumerable<InnerInOut> InnerInOuts => m_innerInOuts;

        protected override IEnumerable<InnerInOut> MyInnerInOuts => m_innerInOuts;

        public override int InstanceNumber => 0;

        public override UserComponentType Type => UserComponentType.UserComponent;

        /// <summary>
        /// Inhibiting the component also inhibits each presented internal element.
        /// </summary>
        public override bool Inhibited
        {
            get => base.Inhibited;
            set
            {
                base.Inhibited = value;
                foreach (GraphElement element in PresentedElements)
                {
                    element.Inhibited = value;
                }
            }
        }

        public void SaveToComponentsFolder()
        {
            XmlDocument xmlDoc = new XmlDocument();

            xmlDoc.AppendChild(GenerateXmlTemplate(xmlDoc));
            xmlDoc.Save(MachinationsVariables.ComponentsDirectory + "\\" + FileName);
        }

        /// <summary>
        /// Only index 0 is accepted, and templateOnly has no effect.
        /// </summary>
        public UserComponentGraph GetInternalGraph(int i, bool templateOnly)
        {
            if(i != 0) throw new ArgumentException();
            return m_internalGraph;
        }

        public override IUserComponentSchema GetUcScheme()
        {
            return this;
        }

        /// <summary>
        /// Similar means the same number of outer in/outs, each with a model partner of equal
        /// InOutNumber that is itself similar. Duplicate numbers in the model make ToDictionary
        /// throw.
        /// </summary>
        public override bool IsSimilar(IUserComponentInstance model)
        {
            if (m_outerInOuts.Count != model.OuterInOuts.Count()) return false;

            Dictionary<int, OuterInOut> modelOutMap = model.OuterInOuts.ToDictionary(outer => outer.InOutNumber);

            return m_outerInOuts.All(outer => modelOutMap.TryGetValue(outer.InOutNumber, out OuterInOut modelOut) && outer.IsSimilar(modelOut));
        }

        public virtual XmlElement GenerateXmlTemplate(XmlDocument document)
        {
            XmlElement element = document.CreateElement("ComponentTemplate");
            
            element.SetAttribute("name", Name);
            // The created time is written with ToString and parsed back with DateTime.Parse in
            // ReadXmlTemplate, so both use the current culture's format.
            element.SetAttribute("created", m_created.ToString());
            element.SetAttribute("inOutCounter", m_nextInOutNumber.ToString());
            m_internalGraph.FillXmlElement(element);
            return element;
        }

        /// <summary>
        /// A missing created attribute becomes the current time, and a missing counter becomes 0.
        /// The internal graph is cleared before loading, and the inner in/out list is rebuilt
        /// afterwards.
        /// </summary>
        public void ReadXmlTemplate(XmlElement element)
        {
            Name = element.GetAttribute("name");
            m_created = element.HasAttribute("created") ? DateTime.Parse(element.GetAttribute("created")) : DateTime.Now;
            m_nextInOutNumber = element.HasAttribute("inOutCounter") ? int.Parse(element.GetAttribute("inOutCounter")) : 0;
            if (element.HasAttribute("InOutVersion"))
                m_nextInOutNumber = int.Parse(element.GetAttribute("inOutCounter"));
            
            m_internalGraph.Clear();
            ProgramControlUtils.LoadGraph(true, m_internalGraph, element, null, true);
            AddInOutsAfterLoad();
        }

        /// <summary>
        /// A UserComponent element is created when none is passed in. The base method then adds
        /// position, radius and color.
        /// </summary>
        public override XmlElement GenerateXml(XmlDocument document, XmlElement element = null)
        {
            if (element == null)
            {
                element = document.CreateElement("UserComponent");
            }
            element.SetAttribute("name", Name);
            element.SetAttribute("created",  m_created.ToString());
               
            return base.GenerateXml(document, element);
        }

        /// <summary>
        /// vyuzito pri kopirovani
        /// </summary>
        protected virtual void AddInOutsAfterLoad()
        {
            // The list is rebuilt, so a repeated read does not list an in/out twice.
            m_innerInOuts.Clear();
            // Every inner in/out found in the loaded graph is bound back to this component.
            foreach (InnerInOut inner in m_internalGraph.Elements.OfType<InnerInOut>())
            {
                inner.UserComponent = this;
                m_innerInOuts.Add(inner);
            }
        }

        /// <summary>
        /// Reloads the template from disk, looking first for the name-and-date file and then for
        /// plain Name.xml. With no file, the name "InitComponent" yields an empty component and any
        /// other name throws.
        /// </summary>
        public IUserComponentSchema Clone()
        {
            string fileName = null;


            if (System.IO.File.Exists(MachinationsVariables.ComponentsDirectory + "\\" + FileName))
            {
                fileName = FileName;
            } else if (System.IO.File.Exists(MachinationsVariables.ComponentsDirectory + "\\" + Name + ".xml"))
            {
                fileName = Name + ".xml";
            }

            if (fileName != null)
            {
                try
                {
                    return new UserComponent(MachinationsVariables.ComponentsDirectory + "\\" + fileName);
                }
                catch (System.IO.FileNotFoundException)
                {
                    // A missing file is reported and the exception is rethrown.
                    MessageBox.Show("Komponentu se nepodařilo načíst");
                    throw;
                }
            } else if (Name.Equals("InitComponent"))
            {
                return new UserComponent()
                       {
                           Name = "InitComponent"
                       };
            }

            throw new NotImplementedException();


        }


        /// <summary>
        /// Puts the component into a graph in its zipped form: the component itself, its
        /// registration in UserComponents, and its outer in/outs.
        /// </summary>
        public override void AppendToGraph(Graph graph)
        {
            m_graph = graph;
            graph.AddElement(this);
            graph.UserComponents.Add(this);
            m_outerInOuts.ForEach(graph.AddElement);
        }

        public IUserComponentInstance GetNewUcInstance(IUserComponentInstance previousInstance = null)
        {
            return this;
        }


        public IUserComponentInstance GetInstance(int instanceNumber)
        {
            return this;
        }

        /// <summary>
        /// Outer in/outs are matched to inner ones by number. For example, inner numbers {0, 2}
        /// against outers {0, 1}: outer 0 is updated from its inner in/out, outer 2 is created at
        /// inner 2's position, and outer 1 is removed.
        /// </summary>
        public override void UpdateOuters()
        {
            Dictionary<int, OuterInOut> outers = m_outerInOuts.ToDictionary(outer => outer.InOutNumber);

            m_innerInOuts.ForEach(inner =>
                                  {
                                      OuterInOut outer;
                                      if (!outers.TryGetValue(inner.InOutNumber, out outer))
                                      {
                                          outer = new OuterInOut(this, inner.Position, 0, inner.InOutNumber,
                                              this, inner.Input)
                                                  {
                                                      Name = inner.Name
                                                  };
                                          this.m_outerInOuts.Add(outer);
                                      }
                                      else
                                      {
                                          outer.UpdateFields(inner);
                                      }
                                  });
            
            //delete unnecessary outer
            
            HashSet<int> innerNumbers = new HashSet<int>(m_innerInOuts.Select(inner => inner.InOutNumber));
            
            m_outerInOuts.RemoveAll(outer => !innerNumbers.Contains(outer.InOutNumber));

        }

        public IEnumerable<IUserComponentInstance> GetInstances()
        {
            return new[] {this};
        }

        public void GenerateNewVersion()
        {
            //created is in String which I can parse because I have it in ToString format (round seconds and lose precision)
            m_created = DateTime.Parse(DateTime.Now.ToString()); 
        }

        public override void AddLoadedOuterInOut(OuterInOut inOut)
        {
            m_outerInOuts.Add(inOut);
            inOut.UserComponent = this;
        }

        /// <summary>
        /// Outputs are refused, and RemoveOutput does nothing.
        /// </summary>
        public override void AddOutput(MachinationsConnection connection)
        {
            throw new NotImplementedException("Neni jasny co by měl Output komponenty dělat");
        }

        public override void RemoveOutput(MachinationsConnection connection)
        {
            
        }

        /// <summary>
        /// Without an explicit input flag, the constructor that has no input argument is used. With
        /// counter 3, asking for number 7 leaves the counter at 8, and asking for none uses 3 and
        /// leaves 4.
        /// </summary>
        public virtual InnerInOut CreateInOut(Point position, bool? input = null, int? inOutNumber = null)
        {
            InnerInOut innerInOut = input == null
                ? new InnerInOut(this, position, inOutNumber ?? m_nextInOutNumber)
                : new InnerInOut(this, position, inOutNumber ?? m_nextInOutNumber, input.Value);

            // The counter advances even when an explicit number is given, and past that number,
            // so numbers that were used are never handed out again.
            m_nextInOutNumber = Math.Max(m_nextInOutNumber, innerInOut.InOutNumber) + 1;
            m_innerInOuts.Add(innerInOut);
            m_internalGraph.AddElement(innerInOut);
            return innerInOut;
        }


        /// <summary>
        /// Removes the in/out only from the list; it stays in the internal graph.
        /// </summary>
        public void RemoveInOut(InnerInOut inOut)
        {
            m_innerInOuts.Remove(inOut);
        }

        /// <summary>
        /// Deletes the file named by the current name and creation time.
        /// </summary>
        public void DeleteXmlTemplate()
        {
            System.IO.File.Delete(MachinationsVariables.ComponentsDirectory + "\\" + FileName);
        }

        /// <summary>
        /// Schemas match on name, on creation time in MMdd_hhmmss form (which ignores the year),
        /// and on being a plain user component.
        /// </summary>
        public bool SameSchema(IUserComponentSchema otherSchema)
        {
            return m_name.Equals(otherSchema.Name) && Created.ToString("MMdd_hhmmss").Equals(otherSchema.Created.ToString("MMdd_hhmmss")) && otherSchema.Type == UserComponentType.UserComponent;
        }

        /// <summary>
        /// Nested components are those registered in the internal graph.
        /// </summary>
        public IEnumerable<IUserComponentSchema> GetInnerComponents()
        {
            return m_internalGraph.UserComponents;
        }
    }
}
