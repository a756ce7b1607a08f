/*
 * Describes a storage area and the IDs of its products. A new area starts active, with ID -1 and
 * an empty list.
 */
#region

using System.Collections.Generic;

#endregion

namespace Infrastructure.Common.Models
{
	public class StorageAreaModel
	{
		public int AreaID { get; set; } = -1;
		public string Name { get; set; } = string.Empty;
		public List<int> Products { get; set; } = new List<int>();
		public bool IsActive { get; set; } = true;
		public bool Saved { get; set; }
	}
}
