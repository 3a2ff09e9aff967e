/*
 * Resolves the type names of saved diagrams to symbol and connection-type objects built once when
 * the class is first used, so every lookup of a name returns the same shared instance.
 */
using System.Collections.Generic;
using System.Linq;
using Machinations.FromFlash.graph;

namespace Machinations.FromFlash.machinations.model {
	/// <summary>
	/// The symbol and connection type names that saved diagrams use. A name the program does not
	/// write throws UnsupportedElementException.
	/// </summary>
	public static class MachinationsGrammar {
		/// <summary>
		/// Keys are the enum names from ToString, so a node class left out of this array cannot be
		/// loaded.
		/// </summary>
		static readonly Dictionary<string, GraphSymbol> m_symbols = new[] {
			NodeClass.Pool, NodeClass.Gate, NodeClass.Source, NodeClass.Drain, NodeClass.Converter,
			NodeClass.Trader, NodeClass.EndCondition, NodeClass.Register, NodeClass.Delay,
			NodeClass.ArtificialPlayer, NodeClass.InnerInOut, NodeClass.OuterInOut
		}.ToDictionary(nodeClass => nodeClass.ToString(), nodeClass => new GraphSymbol(nodeClass, nodeClass.ToString()));

		static readonly Dictionary<string, GraphConnectionType> m_connectionTypes = new[] {
			ConnectionClass.ResourceConnection, ConnectionClass.StateConnection
		}.ToDictionary(c => c.ToString(), c => new GraphConnectionType(c, c.ToString()));

		public static GraphSymbol GetSymbol(string name) {
			GraphSymbol symbol;
			// Null is tested first because TryGetValue would throw ArgumentNullException on it.
			// The match is case-sensitive, so "pool" does not find Pool.
			if (name == null || !m_symbols.TryGetValue(name, out symbol)) throw new UnsupportedElementException(name);
			return symbol;
		}

		public static GraphConnectionType GetConnectionType(string name) {
			GraphConnectionType type;
			if (name == null || !m_connectionTypes.TryGetValue(name, out type)) throw new UnsupportedElementException(name);
			return type;
		}
	}
}
