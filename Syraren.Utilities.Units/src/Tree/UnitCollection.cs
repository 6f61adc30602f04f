/*
 * Accumulates units with powers, merging equal units by adding their powers and dropping any unit
 * whose powers cancel to zero.
 */
using System;
using System.Collections.Generic;

namespace Syraren.Utilities.Units.Tree
{
    internal class UnitCollection : IUnitCollection
    {
        private readonly List<UnitCollectionItem> m_displayItems = new List<UnitCollectionItem>();

        public IEnumerable<UnitCollectionItem> Items => m_displayItems;

        public void Add(IUnit value, int power = 1)
        {
            Add(new UnitCollectionItem(value, power));
        }

        public void Add(UnitCollectionItem item)
        {
            foreach (var existingItem in m_displayItems)
            {
                if (existingItem.Value.Equals(item.Value))
                {
                    existingItem.ConsolidatePowers(item.Power);
                    if (existingItem.Power == 0)
                    {
                        // The return right after the removal keeps the loop from moving on over
                        // the changed list; e.g. adding a power of 1 to an existing −1 removes the
                        // entry.
                        m_displayItems.Remove(existingItem);
                    }
                    return;
                }
            }

            m_displayItems.Add(item);
        }
    }
}
