/*
 * Names a kind of connection and maps connection classes to model objects, and model objects to
 * views. A merged key selects the merged variant of the same class; any class other than resource
 * or state throws.
 */
using System;
using Machinations.UserComponents;

namespace Machinations.FromFlash.graph {
	public class GraphConnectionType {
		public string Name;
		public ConnectionClass ConnectionClass;

		public GraphConnectionType(ConnectionClass connectionClass, string name) {
			ConnectionClass = connectionClass;
			Name = name;
		}

		/// <summary>
		/// Without a key a plain connection is made. With one, the key goes to the merged type, so
		/// StateConnection plus a key yields a MergedStateConnection.
		/// </summary>
		public static Machinations.FromFlash.machinations.model.MachinationsConnection GetConnectionFromClass(
			ConnectionClass connectionClass, MergedConnectionKey? mergedConnectionKey = null) {
			if (mergedConnectionKey == null) {
				switch(connectionClass) {
					case ConnectionClass.ResourceConnection:
						return new Machinations.FromFlash.machinations.model.ResourceConnection();
					case ConnectionClass.StateConnection:
						return new Machinations.FromFlash.machinations.model.StateConnection();
					default:
						throw new ArgumentOutOfRangeException(nameof(connectionClass), connectionClass, null);
				}
			}
			else {
				switch(connectionClass) {
					case ConnectionClass.ResourceConnection:
						return new Machinations.FromFlash.machinations.model.MergedResourceConnection(mergedConnectionKey.Value);
					case ConnectionClass.StateConnection:
						return new Machinations.FromFlash.machinations.model.MergedStateConnection(mergedConnectionKey.Value);
					default:
						throw new ArgumentOutOfRangeException(nameof(connectionClass), connectionClass, null);
				}
			}
		}

		public static Machinations.GUI.IConnectionView GetViewFromClass(Machinations.FromFlash.machinations.model.MachinationsConnection connection, System.Windows.Point? startingPoint=null) {
			// Type patterns also match subclasses, so a merged connection gets the view of its
			// base class. Any other connection type throws.
			switch(connection){
				case Machinations.FromFlash.machinations.model.ResourceConnection resourceConnection:
					return new Machinations.GUI.ResourceConnectionView(resourceConnection, startingPoint);
				case Machinations.FromFlash.machinations.model.StateConnection stateConnection:
					return new Machinations.GUI.StateConnectionView(stateConnection, startingPoint);
			}
			throw new ArgumentOutOfRangeException(nameof(connection));
		}
	}
}
