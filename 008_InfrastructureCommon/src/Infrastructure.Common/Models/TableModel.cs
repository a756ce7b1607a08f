/*
 * Describes a named table with its list of ColumnModel columns, which starts empty, and its
 * creation and modification times.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace Infrastructure.Common.Models
{
	public class TableModel
	{
		public string Name { get; set; }
		public List<ColumnModel> Columns { get; set; } = new List<ColumnModel>();
		public DateTime CreatedDate { get; set; }
		public DateTime ModifiedDate { get; set; }
	}
}
