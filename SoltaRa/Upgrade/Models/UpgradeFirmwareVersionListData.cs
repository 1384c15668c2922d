/*
 * Wraps a firmware version list with read-only count and indexed access.
 * GetFirmwareVersionListInfo sorts the list before wrapping it.
 */
using System.Collections.Generic;

namespace SoltaRa.Upgrade.Models
{
    /// <summary>
    /// A device's firmware versions, newest first.
    /// </summary>
    public class UpgradeFirmwareVersionListData
    {
        /// <summary>
        /// The list passed in is kept, not copied.
        /// </summary>
        private readonly List<UpgradeFirmwareVersionItem> mItems;

        public UpgradeFirmwareVersionListData(List<UpgradeFirmwareVersionItem> items)
        {
            mItems = items;
        }

        public int Count => mItems.Count;

        /// <summary>
        /// Throws ArgumentOutOfRangeException outside 0 to Count - 1.
        /// </summary>
        public UpgradeFirmwareVersionItem this[int index] => mItems[index];
    }
}
