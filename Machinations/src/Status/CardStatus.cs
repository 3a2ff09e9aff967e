/*
 * Keeps a snapshot of which cards of one Cards element are taken, tagged with a step number. The
 * snapshot can be written back to the live element, and it can report whether the live flags have
 * moved away from it.
 */
using Machinations.UserComponents;
using System.Collections.Generic;
using System.Linq;

namespace Machinations.Status
{
    public class CardStatus : IElementStatus
    {
        private readonly int m_step;
        private Dictionary<UserComponent, bool> m_takenCards;
        private readonly Cards m_cards;

        public CardStatus(Cards cards, int step)
        {
            m_step = step;
            m_cards = cards;
            // The dictionary is copied, so later changes to the live TakenCards do not alter the
            // snapshot.
            m_takenCards = new Dictionary<UserComponent, bool>(m_cards.TakenCards);
        }

        public int Step => m_step;

        public void Restore()
        {
            bool changed = false;

            // Only entries that differ are written back. Each saved key is looked up in the live
            // dictionary, so both must hold the same cards.
            foreach (KeyValuePair<UserComponent, bool> keyValuePair in m_takenCards)
            {
                if (m_cards.TakenCards[keyValuePair.Key] != keyValuePair.Value)
                {
                    m_cards.TakenCards[keyValuePair.Key] = keyValuePair.Value;
                    // The flag passed on is the restored value of the last differing entry, not an
                    // OR of all of them. It stays false when nothing differed.
                    changed = keyValuePair.Value;
                }
            }

            m_cards.CardChanged(changed);
        }

        public bool NeedNewStatus()
        {
          // Each live key is looked up in the snapshot, so a card added since the snapshot has no
          // saved entry to compare against.
          return m_cards.TakenCards.Any(pair => m_takenCards[pair.Key] != pair.Value);
        }
    }
}
