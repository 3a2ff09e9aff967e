/*
 * Records one firing of a graph element: the step, the element and the activation mode that caused
 * it. The fields are set once in the constructor and exposed through getters for display.
 * Selection is passed through to the element, and entries order by step.
 */
using Machinations.FromFlash.graph;
using Machinations.FromFlash.machinations.model;
using System;

namespace Machinations.Log
{
    /// <summary>
    /// One firing of an element during a step, with the reason it fired.
    /// </summary>
    public class ActionLog : IComparable<ActionLog>
    {
        private readonly int m_step;
        private readonly GraphElement m_element;
        private readonly ActivationMode m_cause;

        public ActionLog(int step, GraphElement element, ActivationMode cause)
        {
            m_step = step;
            m_element = element;
            m_cause = cause;
        }

        public int Step
        {
            get { return m_step; }
        }

        public ActivationMode Mode
        {
            get { return m_cause; }
        }

        public string Cause
        {
            // This is the enum member's name, so ActivationMode.Interactive gives "Interactive".
            get { return m_cause.ToString(); }
        }

        public string ElementName
        {
            get { return m_element.GetMMName(); }
        }

        public NodeClass ElementClass
        {
            get
            {
                // Elements that are not MachinationsNode instances report NodeClass.None.
                if (m_element is MachinationsNode node)
                {
                    return node.NodeClass;
                }
                else return NodeClass.None;
            }
        }

        public void Select(bool select)
        {
            if (select) m_element.Selected();
            else m_element.UnSelected();
        }

        /// <summary>
        /// Sorts newer steps first; entries in the same step compare equal.
        /// </summary>
        public int CompareTo(ActionLog other)
        {                 
            // Equal steps compare as 0, so an unstable sort such as List.Sort keeps no defined
            // order among firings of the same step.
            if (Step > other.Step) return -1;
            if (Step == other.Step) return 0;
            return 1;
        }

        public override string ToString()
        {
            // With step 4 and cause Interactive this gives "4: ", then the element name, then "
            // (Interactive)".
            return Step + ": " + ElementName + " (" + Cause + ")";
        }
    }
}
