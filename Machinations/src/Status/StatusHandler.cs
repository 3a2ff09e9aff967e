/*
 * Records snapshots of the graph, of its stateful elements and of card templates per step, so the
 * simulation can be rolled back. A snapshot is kept only when NeedNewStatus reports it is needed,
 * so each element holds a sparse list ordered by step, and its state at a step is the last
 * snapshot at or before it. The graph's StepChanged and TurnFinished events drive recording.
 * CreateFirstRecord must run before CreateStatus or RestoreStatus, because it creates the graph
 * snapshot list; RemoveStatusesAfter drops history past a step.
 */
using Machinations.FromFlash.machinations.model;
using Machinations.UserComponents;
using System;
using System.Collections.Generic;
using System.Linq;
using Xceed.Wpf.Toolkit;
using Machinations.FromFlash.graph;

namespace Machinations.Status
{
    public class StatusHandler
    {
        private readonly MachinationsGraph m_graph;
        /// <summary>
        /// Snapshots per element or schema in ascending step order, keyed by the model objects
        /// themselves.
        /// </summary>
        private Dictionary<object, List<IElementStatus>> m_memory;
        private List<IElementStatus> m_graphMemory;
        /// <summary>
        /// Highest step with a recorded snapshot; RestoreStatus rejects steps above it.
        /// </summary>
        private int m_lastRecord;
        private bool m_shouldCreateStatus;

        public Action LastRecordChanged;

        public StatusHandler(MachinationsGraph graph)
        {
            m_graph = graph;
            // Flags a snapshot only when the new step directly follows the last record, as with
            // last record 4 and step 5; the snapshot itself is taken when the turn finishes.
            m_graph.StepChanged += () =>
            {
                if (LastRecord == m_graph.Step - 1)
                {
                    m_shouldCreateStatus = true;
                }
            };

            m_graph.TurnFinished += () =>
            {
                if (m_shouldCreateStatus)
                {
                    m_shouldCreateStatus = false;
                    CreateStatus();
                }
            };

            m_memory = new Dictionary<object, List<IElementStatus>>();
            Reset();
        }

        public int LastRecord
        {
            get { return m_lastRecord; }
            private set {
                if (m_lastRecord != value)
                {
                    m_lastRecord = value;
                    LastRecordChanged?.Invoke();
                }
            }
        }

        public void Reset()
        {
            m_memory.Clear();
            LastRecord = 0;
        }

        public void CreateFirstRecord()
        {
            m_graphMemory = new List<IElementStatus> { new GraphStatus(m_graph) };

            foreach (object element in SchemasWithStatuses().Concat<object>(ElementsWithStatuses()))
            {
                // The dynamic cast picks the GetStatus overload from the element's runtime type.
                // Existing entries are kept, so a repeated call does not replace their first
                // snapshot.
                IElementStatus status = TypesWithStatuses.GetStatus((dynamic)element, 0);

                if (!m_memory.ContainsKey(element))
                {
                    m_memory.Add(element, new List<IElementStatus>());
                    m_memory[element].Add(status);
                }
            }

            LastRecord = 0;
        }

        public void CreateStatus()
        {
            // A new snapshot is added only when the last one reports NeedNewStatus; elements seen
            // for the first time always get one at the current step.
            if (m_graphMemory.Last().NeedNewStatus()) m_graphMemory.Add(new GraphStatus(m_graph));

            foreach (object element in SchemasWithStatuses().Concat<object>(ElementsWithStatuses()))
            {
                bool createNewStatus = false;
                if (!m_memory.ContainsKey(element))
                {
                    m_memory.Add(element, new List<IElementStatus>());
                    createNewStatus = true;
                }
                    else
                    {
                    createNewStatus = m_memory[element].Last().NeedNewStatus();
                    }

                if (createNewStatus)
                    m_memory[element]
                        .Add(TypesWithStatuses.GetStatus((dynamic)element, m_graph.Step));

                
            }

            LastRecord = m_graph.Step;
        }

        public void RestoreStatus(int step)
        {
            // Last below throws if no graph snapshot lies at or before step; the step 0 record
            // covers any non-negative step.
            if (step > m_lastRecord) throw new ArgumentException();

            RestoreIfNeeded(m_graphMemory.Last(status => status.Step <= step));

            foreach (IUserComponentSchema ucSchema in SchemasWithStatuses())
            {
                RestoreIfNeeded
                    (StatusAt(ucSchema, step));
            }

            foreach (GraphElement element in ElementsWithStatuses())
            {
                // A state connection with no snapshot at or before step, such as one first
                // recorded later, has its State assigned to itself when its label is a condition,
                // which runs the State setter again.
                if (element is StateConnection stateConnection &&
                    (!m_memory.ContainsKey(element) || 
                    !m_memory[element].Any(status => status.Step <= step)))
                {
                    if (stateConnection.Label.IsCondition())
                        stateConnection.State = stateConnection.State;
                }
                else
                    RestoreIfNeeded                    
                        (StatusAt(element, step));
                    
            }
        }

        public void RemoveStatusesAfter(int step)
        {
            m_graphMemory.RemoveAll(status => status.Step > step);

            foreach(var pair in m_memory)
            {
                pair.Value.RemoveAll(status => status.Step > step);
            }

            // Elements whose lists became empty are dropped, so the next CreateStatus treats them
            // as new and records them.
            m_memory = m_memory
                .Where(pair => pair.Value.Count > 0)
                .ToDictionary(pair => pair.Key, pair => pair.Value);

            // LastRecord becomes step even without a snapshot at it, so a later StepChanged to
            // step+1 arms recording again.
            LastRecord = step;

        }
 
        private IEnumerable<GraphElement> ElementsWithStatuses()
        {
            // Matches exact runtime types, so subclasses of the listed types are not recorded.
            return m_graph.Elements.Where(element =>
                TypesWithStatuses.ElementTypes.Contains(element.GetType()));
        }

        private IEnumerable<IUserComponentSchema> SchemasWithStatuses()
        {
            return m_graph.UserComponents.Where(uc =>
                TypesWithStatuses.TemplateTypes.Contains(uc.GetType()));
        }

        /// <summary>
        /// The last snapshot at or before the step, or null for an element added after it, which
        /// is then left as it is.
        /// </summary>
        private IElementStatus StatusAt(object element, int step)
        {
            return m_memory.TryGetValue(element, out var statuses) ? statuses.LastOrDefault(status => status.Step <= step) : null;
        }

        /// <summary>
        /// A null from StatusAt means there is nothing to restore; a snapshot is applied only when
        /// it reports NeedNewStatus.
        /// </summary>
        private void RestoreIfNeeded(IElementStatus lastStatus)
        {
            if (lastStatus != null && lastStatus.NeedNewStatus()) lastStatus.Restore();
        }
    }

    public static class TypesWithStatuses
    {
        /// <summary>
        /// Each type listed here needs a matching GetStatus overload, since the dynamic call
        /// resolves one at run time and throws when there is none.
        /// </summary>
        public static List<Type> ElementTypes = new List<Type>
        {
            typeof(Pool),
            typeof(ResourceConnection),
            typeof(StateConnection),
            typeof(Register),
            typeof(Delay)
        };

        public static List<Type> TemplateTypes = new List<Type>
        {
            typeof(Cards)
        };

        public static IElementStatus GetStatus(Pool pool, int step)
        {
            return new PoolStatus(pool, step);
        }

     
        public static IElementStatus GetStatus(ResourceConnection connection, int step)
        {
            return new ConnectionStatus(connection, step);
        }

        public static IElementStatus GetStatus(StateConnection connection, int step)
        {
            return new StateConnectionStatus(connection, step);
        }

        public static IElementStatus GetStatus(Cards cards, int step)
        {
            return new CardStatus(cards, step);
        }

        public static IElementStatus GetStatus(Register register, int step)
        {
            return new RegisterStatus(register, step);
        }

        public static IElementStatus GetStatus(Delay delay, int step)
        {
            return new DelayStatus(delay, step);
        }

        /// <summary>
        /// Builds a new list with a new Resource per entry, carrying over only colour and position.
        /// </summary>
        public static List<Resource> CloneResources(this List<Resource> original)
        {
            var clone = new List<Resource>();
            original.ForEach(r => clone.Add(new Resource(r.Color, r.Position)));
            return clone;
        }
    }
}
