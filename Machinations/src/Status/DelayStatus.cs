/*
 * Records a delay's resource list at a given step. On restore it puts that list back and notifies
 * listeners, and it reports whether the live list differs from the saved one.
 */
using System.Collections.Generic;
using System.Linq;
using Machinations.FromFlash.machinations.model;

namespace Machinations.Status
{
    public class DelayStatus : IElementStatus
    {
        private readonly List<Resource> m_resources;
        private readonly Delay m_delay;
        private readonly int m_step;

        public DelayStatus(Delay delay, int step)
        {
            m_delay = delay;
            m_resources = TypesWithStatuses.CloneResources(delay.Resources);
            m_step = step;
        }

        public int Step => m_step;

        public void Restore()
        {
            // Restoring goes through CloneResources again rather than assigning the saved list
            // directly.
            m_delay.Resources = TypesWithStatuses.CloneResources(m_resources);
            m_delay.OnChanged("Status restored", null);
        }

        public bool NeedNewStatus()
        {
            // The comparison follows list order and uses Resource's own equality.
            return !m_resources.SequenceEqual(m_delay.Resources);
        }
    }
}
