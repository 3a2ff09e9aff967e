/*
 * A resource connection bound to a merged key that copies each real inhibition change onto the
 * key's inner and outer connections. It equals only connections of the same type whose base
 * equality and key both match.
 */
using System;
using Machinations.UserComponents;

namespace Machinations.FromFlash.machinations.model {
	public class MergedResourceConnection : ResourceConnection, IEquatable<MergedResourceConnection>,
		IMergedConnection {
		readonly MergedConnectionKey m_mergedConnectionKey;

		public MergedResourceConnection(MergedConnectionKey mergedConnectionKey) {
			m_mergedConnectionKey = mergedConnectionKey;
		}

		public MergedConnectionKey MergedConnectionKey {
			get { return m_mergedConnectionKey; }
		}

		protected override void InhibitedChangeForReal() {
			// The base runs first so Inhibited already holds the new value when it is copied to
			// both parts.
			base.InhibitedChangeForReal();
			m_mergedConnectionKey.InnerConnection.ForceChangeInhibition(Inhibited);
			m_mergedConnectionKey.OuterConnection.ForceChangeInhibition(Inhibited);
		}

		#region object equality

		public bool Equals(MergedResourceConnection other) {
			if (other == null) return false; if (ReferenceEquals(this, other)) return true;
			return base.Equals(other) && m_mergedConnectionKey.Equals(other.m_mergedConnectionKey);
		}

		public override bool Equals(object obj) {
			if (obj == null) return false; if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != GetType()) return false;
			return Equals((MergedResourceConnection)obj);
		}

		public override int GetHashCode() {
			// The base hash is multiplied by 397 before the XOR so it mixes with the key hash
			// instead of cancelling it.
			return (base.GetHashCode() * 397) ^ (m_mergedConnectionKey.GetHashCode());
		}

		#endregion //!object equality
	}
}
