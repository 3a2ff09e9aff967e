/*
 * Joins one inner in/out of a component with its outer in/out and makes one merged connection for
 * every inner/outer connection pair, keyed by MergedConnectionKey. ProcessConnections switches the
 * graph between two wirings. When zipped, the inner and outer connections are attached and every
 * merged connection is removed. When unzipped, the inner and outer connections are detached, the
 * merged ones are attached, and the state connections feeding the inner or outer ones are
 * recreated against each merged connection. Processing runs inner connections, then outer ones,
 * then merged ones.
 */
using Machinations.FromFlash.graph;
using Machinations.FromFlash.machinations.model;
using System.Collections.Generic;
using System.Linq;

namespace Machinations.UserComponents
{
    /// <summary>
    /// Dictionary key for one inner/outer connection pair; the pair order matters, since (a, b) and
    /// (b, a) are different keys.
    /// </summary>
    public struct MergedConnectionKey
    {
        public MergedConnectionKey(GraphConnection innerConnection, GraphConnection outerConnection)
        {
            m_innerConnection = innerConnection;
            m_outerConnection = outerConnection;
        }

        public GraphConnection InnerConnection
        {
            get { return m_innerConnection; }
        }

        public GraphConnection OuterConnection
        {
            get { return m_outerConnection; }
        }

        public override bool Equals(object obj)
        {
            // Objects of other types are never equal; same-typed keys compare both connections
            // with ==.
            return obj is MergedConnectionKey && this == (MergedConnectionKey) obj;
        }

        public override int GetHashCode()
        {
            // The XOR makes the hash ignore which side each connection is on, but equality still
            // checks the order.
            return InnerConnection.GetHashCode() ^ OuterConnection.GetHashCode();
        }

        public static bool operator ==(MergedConnectionKey x, MergedConnectionKey y)
        {
            return x.InnerConnection == y.InnerConnection &&
                   x.OuterConnection == y.OuterConnection;
        }

        public static bool operator !=(MergedConnectionKey x, MergedConnectionKey y)
        {
            return !(x == y);
        }

        private readonly GraphConnection m_innerConnection;
        private readonly GraphConnection m_outerConnection;
    }

    public class MergedInOut : IInOut
    {
        /// <summary>
        /// Every inner connection is paired with every outer one, so 2 outer and 3 inner
        /// connections give 6 merged connections; a connection listed twice in one list gives a
        /// duplicate key, and Add throws.
        /// </summary>
        public MergedInOut(InnerInOut innerInOut, OuterInOut outerInOut)
        {
            m_innerInOut = innerInOut;
            m_outerInOut = outerInOut;
            m_mergedConnections = new Dictionary<MergedConnectionKey, MachinationsConnection>();
            // Create merged connections
            OuterConnections.ForEach(oc =>
            {
                InnerConnections.ForEach(ic =>
                {
                    var key = new MergedConnectionKey(ic, oc);
                    MachinationsConnection mergedConnection =
                        GraphConnectionType.GetConnectionFromClass(m_innerInOut.ConClass, key);
                    // Set start and end
                    if (Input)
                    {
                        // For an input, flow enters from outside, so the merged connection runs
                        // from the outer start to the inner end; for an output, it runs from the
                        // inner start to the outer end.
                        mergedConnection.Start = oc.Start;
                        mergedConnection.End = ic.End;
                    }
                    else
                    {
                        mergedConnection.Start = ic.Start;
                        mergedConnection.End = oc.End;
                    }
                    // Set attributes
                    mergedConnection.Label = ic.Label;

                    m_mergedConnections.Add(key, mergedConnection);
                });
            });
        }

        public string Name
        {
            get { return m_innerInOut.Name; }
        }
        public List<MachinationsConnection> OuterConnections
        {
            get { return m_outerInOut.OuterConnections; }
        }

        public List<MachinationsConnection> InnerConnections
        {
            get { return m_innerInOut.InnerConnections; }
        }

        public IEnumerable<MachinationsConnection> MergedConnections
        {
            get { return m_mergedConnections.Values;
            }
        }

        public bool Input
        {
            get { return m_innerInOut.Input; }
        }
        public void Dispose()
        {
            // Disposing a merged in/out is not supported and always throws.
            throw new System.NotSupportedException();
        }

        public void ProcessConnections(bool zipped, Graph graph)
        {
            // Inner and outer connections are handled before merged ones.
            InnerConnections.ForEach(innerConnection =>
            {
                ProcessInnerConnections(innerConnection, zipped, graph);
            });
            OuterConnections.ForEach(outerConnection =>
            {
                ProcessOuterConnections(outerConnection, zipped, graph);
            });

            foreach (var mergedConnection in m_mergedConnections.Values)
            {
                ProcessMergedConnection(mergedConnection, zipped, graph);
            }
        }

        private IEnumerable<MachinationsConnection> GetMergedConnections(MachinationsConnection connection, bool isInner)
        {
            // Keys are always built as (inner, outer), whichever side the given connection is on.
            return isInner ?
                OuterConnections.Select(oc => GetMergedConnection(connection, oc)) :
                InnerConnections.Select(ic => GetMergedConnection(ic, connection));
        }

        private MachinationsConnection GetMergedConnection(MachinationsConnection innerConnection,
            GraphConnection outerConnection)
        {
            return m_mergedConnections[new MergedConnectionKey(innerConnection, outerConnection)];
        }

        private void ProcessInnerConnections(MachinationsConnection innerConnection, bool zipped, Graph graph)
        {
            // Only the side facing into the component is reattached: the end for an input, the
            // start for an output. The Contains checks keep repeated zips from adding duplicates.
            if (zipped) // zip connections (only Input or only Output needs to be done)
            {
                if (Input)
                {
                    if (!innerConnection.End.Inputs.Contains(innerConnection))
                        innerConnection.End.AddInput(innerConnection);
                }
                else
                {
                    if (!innerConnection.Start.Outputs.Contains(innerConnection))
                        innerConnection.Start.AddOutput(innerConnection);
                }
                // set inputs of outer connections
                foreach (var merged in GetMergedConnections(innerConnection, true))
                {
                    foreach (var inputConnection in innerConnection.Inputs.Cast<MachinationsConnection>())
                    {
                        // The same inputs are visited once for each merged connection.
                        if (!inputConnection.Start.Outputs.Contains(inputConnection))
                            inputConnection.Start.AddOutput(inputConnection);
                    }
                }
            }
            else // unzip connections
            {
                // For each merged connection, every state connection feeding this inner connection
                // gets a new state connection from the same start to the merged one, with its
                // colour and label text. The original is then taken off its start's outputs.
                if (Input)
                    innerConnection.End.RemoveInput(innerConnection);
                else
                    innerConnection.Start.RemoveOutput(innerConnection);
                // remove inputs of outer connections
                foreach (var merged in GetMergedConnections(innerConnection, true))
                {
                    foreach (var inputConnection in innerConnection.Inputs.Cast<MachinationsConnection>())
                    {
                        graph.CreateStateConnection(inputConnection.Start, merged, inputConnection.Color,inputConnection.Label.Text);
                        inputConnection.Start.RemoveOutput(inputConnection);
                    }
                }
            }
        }

        private void ProcessOuterConnections(MachinationsConnection outerConnection, bool zipped, IGraph graph)
        {
            if (zipped)
            {
                // Only the outside end is touched, and it may be null, hence the null-conditional
                // calls.
                if (Input)
                    outerConnection.Start?.AddOutput(outerConnection);
                else
                    outerConnection.End?.AddInput(outerConnection);
                graph.AddElement(outerConnection);
                // add inputConnections of inner connections
                foreach (var merged in GetMergedConnections(outerConnection, false))
                {
                    foreach (var inputConnection in outerConnection.Inputs.Cast<MachinationsConnection>())
                    {
                        // The Contains check adds each feeding connection to the graph only once,
                        // even though the loop runs once per merged connection.
                        if (graph.Elements.Contains(inputConnection)) continue;
                        inputConnection.Start.AddOutput(inputConnection);
                        graph.AddElement(inputConnection);
                    }
                }
            }
            else
            {
                // Mirrors the zipped branch: detaches and removes the outer connection, then
                // redirects its feeding state connections to each merged connection before
                // removing them.
                if (Input)
                    outerConnection.Start?.RemoveOutput(outerConnection);
                else
                    outerConnection.End?.RemoveInput(outerConnection);
                graph.RemoveElement(outerConnection);
                // add inputConnections of inner connections
                foreach (var merged in GetMergedConnections(outerConnection, false))
                {
                    foreach (var inputConnection in outerConnection.Inputs.Cast<MachinationsConnection>())
                    {
                        graph.CreateStateConnection(inputConnection.Start, merged, inputConnection.Color,inputConnection.Label.Text);
                        inputConnection.Start.RemoveOutput(inputConnection);
                        graph.RemoveElement(inputConnection);
                    }
                }
            }
        }

        private void ProcessMergedConnection(MachinationsConnection mergedConnection, bool zipped, IGraph graph)
        {
            if (zipped)
            {
                // Detaches both ends and removes the connection from the graph; every connection
                // in its Inputs is removed from the graph and from its start's outputs.
                mergedConnection.Start?.RemoveOutput(mergedConnection);
                mergedConnection.End?.RemoveInput(mergedConnection);
                graph.RemoveElement(mergedConnection);
                // merged connection doesn't have inputs, only innerConnections and outerConnections
                foreach (var innerConnection in mergedConnection.Inputs.Cast<MachinationsConnection>())
                {
                    graph.RemoveElement(innerConnection);
                    innerConnection.Start.RemoveOutput(innerConnection);
                }
            }
            else // unzip
            {
                // Attaching both ends and adding the connection to the graph comes before the
                // inhibition checks, so those checks see the new wiring.
                mergedConnection.Start?.AddOutput(mergedConnection);
                mergedConnection.End?.AddInput(mergedConnection);
                graph.AddElement(mergedConnection);
                if (mergedConnection is ResourceConnection)
                    ((ResourceConnection) mergedConnection).CheckInhibition(true);
                (mergedConnection.Start as MachinationsNode)?.CheckInhibition();
                (mergedConnection.End as MachinationsNode)?.CheckInhibition();
                if(mergedConnection is StateConnection)
                    ((StateConnection)mergedConnection).CheckInhibition();
                // don't need to add inputs
            }
        }

        private readonly InnerInOut m_innerInOut;
        private readonly OuterInOut m_outerInOut;
        private readonly Dictionary<MergedConnectionKey, MachinationsConnection> m_mergedConnections;
        
    }
}
