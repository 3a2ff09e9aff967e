/*
 * Stores a pool's contents as a count of resources per color, together with the Shotage value.
 * Restore rebuilds the pool's resource list from those counts, so the restored resources are new
 * objects that keep only their color.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Machinations.FromFlash.machinations.model;

namespace Machinations.Status
{
    public class PoolStatus : IElementStatus
    {
        private Dictionary<Color, int> m_resourceCounts;
        private readonly int m_shortage;
        private readonly Pool m_pool;
        private readonly int m_step;

        /// <summary>
        /// Counts resources per color with keys in order of first appearance. For example, red,
        /// blue, red gives {red: 2, blue: 1}.
        /// </summary>
        private Dictionary<Color, int> GetResources(List<Resource> resources)
        {
            Color[] colors = resources.Select(r => r.Color).Distinct().ToArray();
            return colors.ToDictionary(color => color, color => resources.Count(r => r.Color.Equals(color)));
        }

        public PoolStatus(Pool pool, int step)
        {
            m_pool = pool;
            m_resourceCounts = GetResources(pool.Resources);
            m_shortage = pool.Shotage;
            m_step = step;
        }

        public int Step => m_step;

        public void Restore()
        {
            List<Resource> resources = new List<Resource>();

            foreach (KeyValuePair<Color, int> keyValuePair in m_resourceCounts)
            {
                for (int i = 0; i < keyValuePair.Value; i++)
                {
                    // Each count becomes that many new Resource objects of the saved color.
                    resources.Add(new Resource(keyValuePair.Key, 0));
                }
            }

            m_pool.Resources = resources;
            m_pool.Shotage = m_shortage;
            m_pool.OnChanged("Status restored", null);
        }

        public bool NeedNewStatus()
        {
            // SequenceEqual compares the two dictionaries pair by pair in enumeration order. Equal
            // counts listed in a different color order therefore also report a change.
            return !m_resourceCounts.SequenceEqual(GetResources(m_pool.Resources)) || m_shortage != m_pool.Shotage;
        }
    }
}
