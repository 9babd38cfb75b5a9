/*
 * Describes one bar position a device can be set to, with a numeric ID, display text and optional
 * description, and supplies the fixed list of choices. GetBarPositions copies the shared read-only
 * list into a new ObservableCollection, so callers can bind to the result and change it without
 * touching the shared list. When no bar frame is attached it returns only the N/A entry. ToString
 * adds the description in parentheses when one is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Prirarel.RalriVex.Core.Models
{
	public class BarPosition
	{
		public BarPosition()
		{
		}

		public BarPosition(int barPositionID) : this()
		{
			this.BarPositionID = barPositionID;
			// The number doubles as the display text, so new BarPosition(5) shows "5".
			this.Position = barPositionID.ToString();
		}

		public BarPosition(int barPositionID, string barPosition) : this()
		{
			this.BarPositionID = barPositionID;
			this.Position = barPosition ?? throw new ArgumentNullException(nameof(barPosition));
		}

		public string Position { get; set; }

		public int BarPositionID { get; set; }

        public string Description { get; set; }

		/// <summary>
		/// IDs of 0 or below, or 31 and above, count as N/A; NABarPosition uses ID 0, so it falls
		/// in this range.
		/// </summary>
		public bool IsNABarPosition => BarPositionID <= 0 || BarPositionID >= 31;

		public static ObservableCollection<BarPosition> GetBarPositions(bool isBarFrameAttached = true)
		{
			return isBarFrameAttached
				? new ObservableCollection<BarPosition>(BarPositions)
				: new ObservableCollection<BarPosition> {NABarPosition};
		}

		public override string ToString()
		{
			return this.Position + (string.IsNullOrEmpty(this.Description) ? null : $" ({this.Description})");
		}

		/// <summary>
		/// Must stay above BarPositions because static initializers run in text order; placed below
		/// it, the list's first entry would be null.
		/// </summary>
		public static BarPosition NABarPosition { get; } = new BarPosition(0, "N/A");

		/// <summary>
		/// Holds N/A followed by positions 1 through 28 in ascending order.
		/// </summary>
		public static IReadOnlyCollection<BarPosition> BarPositions { get; } = new List<BarPosition>
		{
            NABarPosition,
			new BarPosition(1),
			new BarPosition(2),
			new BarPosition(3),
			new BarPosition(4),
			new BarPosition(5),
			new BarPosition(6),
			new BarPosition(7),
			new BarPosition(8),
			new BarPosition(9),
			new BarPosition(10),
			new BarPosition(11),
			new BarPosition(12),
			new BarPosition(13),
			new BarPosition(14),
			new BarPosition(15),
			new BarPosition(16),
			new BarPosition(17),
			new BarPosition(18),
			new BarPosition(19),
			new BarPosition(20),
			new BarPosition(21),
			new BarPosition(22),
			new BarPosition(23),
			new BarPosition(24),
			new BarPosition(25),
			new BarPosition(26),
			new BarPosition(27),
			new BarPosition(28),
        }.AsReadOnly();
	}
}
