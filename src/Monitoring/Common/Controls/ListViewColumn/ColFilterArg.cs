/*
 * Event data that carries a set of column filter items together with a path filter string.
 */
using System;
using System.Collections.Generic;

namespace Monitoring.Common.Controls.ListViewColumn
{
	/// <summary>
	/// Description of ColFilterArg.
	/// </summary>
	public class ColFilterArg : EventArgs
	{
		public IEnumerable<FilterColItem> FilterColItems { get; set; }
		public string PathFilter { get; set; }
	}
}
