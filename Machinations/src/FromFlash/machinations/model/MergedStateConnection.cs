/*
 * A state connection bound to a merged key: inhibition changes are copied to the key's inner and
 * outer connections, and equality and hashing rest on the key alone.
 */
using System;
using Machinations.UserComponents;

namespace Machinations.FromFlash.machinations.model {
	public class MergedStateConnection: StateConnection, IMergedConnection,
		IEquatable<MergedStateConnection> {
		readonly MergedConnectionKey m_mergedConnectionKey;

		public MergedStateConnection(MergedConnectionKey mergedConnectionKey) {
			m_mergedConnectionKey = mergedConnectionKey;
		}

		public MergedConnectionKey MergedConnectionKey {
			get { return m_mergedConnectionKey; }
		}

		protected override void InhibitedChangeForReal() {
			// The base runs first so the value copied to both parts is already updated.
			base.InhibitedChangeForReal();
			m_mergedConnectionKey.InnerConnection.ForceChangeInhibition(Inhibited);
			m_mergedConnectionKey.OuterConnection.ForceChangeInhibition(Inhibited);
		}

		#region object equality

		public bool Equals(MergedStateConnection other) {
			if (other == null) return false; if (ReferenceEquals(this, other)) return true;
			// Base equality is not consulted, so two merged state connections with equal keys are
			// equal; the hash uses only the key to match.
			return m_mergedConnectionKey.Equals(other.m_mergedConnectionKey);
		}

		public override bool Equals(object obj) {
			if (obj == null) return false; if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != GetType()) return false;
			return Equals((MergedStateConnection)obj);
		}

		public override int GetHashCode() {
			return m_mergedConnectionKey.GetHashCode();
		}

		#endregion //!object equality
	}
}
