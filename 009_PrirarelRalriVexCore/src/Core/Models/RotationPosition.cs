/*
 * Describes one rotation angle choice in degrees, with a display text and an optional description,
 * and supplies the fixed lists of choices. GetRotationPositions copies either the full list in
 * 15-degree steps or the short list of quarter turns into a new ObservableCollection, so callers
 * can change the result freely. When no bar frame is attached it returns only the N/A entry and
 * ignores isFullList.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Prirarel.RalriVex.Core.Models
{
	public class RotationPosition
	{
		public RotationPosition()
		{
		}

		public RotationPosition(long rotationPositionId) : this()
		{
			this.RotationPositionId = rotationPositionId;
			// The display text is the angle with a degree sign, so 45 gives "45°".
			this.Position = $"{rotationPositionId}°";
		}

		public RotationPosition(long rotationPositionId, string position, string description = null) : this()
		{
			this.RotationPositionId = rotationPositionId;
			this.Position = position ?? throw new ArgumentNullException(nameof(position));
            this.Description = description;
        }

        public string Description { get; set; }

        public long RotationPositionId { get; set; }

        /// <summary>
        /// Gives null for the N/A entry, whose ID is -1, and the ID as an int otherwise; for
        /// example -90 gives -90.
        /// </summary>
        public int? RotationPositionValue => this.IsNARotationPosition ? null : new int?((int)RotationPositionId);

		public string Position { get; set; }

		public bool IsNARotationPosition => RotationPositionId == -1;

		public static ObservableCollection<RotationPosition> GetRotationPositions(bool isFullList = true, bool isBarFrameAttached = true)
		{
			return isBarFrameAttached
				? isFullList
					? new ObservableCollection<RotationPosition>(RotationPositions)
					: new ObservableCollection<RotationPosition>(RotationLessPositions)
				: new ObservableCollection<RotationPosition> {NARotationPosition};
		}

		public override string ToString()
		{
			return this.Position + (string.IsNullOrEmpty(this.Description) ? null : $" ({this.Description})");
		}

		/// <summary>
		/// NARotationPosition and DefaultRotationPosition must stay above both lists because static
		/// initializers run in text order; below them, the lists would hold null entries.
		/// </summary>
		public static RotationPosition NARotationPosition { get; } = new RotationPosition(-1, "N/A");

		public static RotationPosition DefaultRotationPosition { get; } = new RotationPosition(0);

		/// <summary>
		/// Order is N/A, then 0, then 15 up to 180, then -165 up to -15.
		/// </summary>
		public static IReadOnlyCollection<RotationPosition> RotationPositions { get; } = new List<RotationPosition>
		{
            NARotationPosition,
			DefaultRotationPosition,
			new RotationPosition(15),
			new RotationPosition(30),
			new RotationPosition(45),
			new RotationPosition(60),
			new RotationPosition(75),
			new RotationPosition(90),
			new RotationPosition(105),
			new RotationPosition(120),
			new RotationPosition(135),
			new RotationPosition(150),
			new RotationPosition(165),
			new RotationPosition(180),
			new RotationPosition(-165),
			new RotationPosition(-150),
			new RotationPosition(-135),
			new RotationPosition(-120),
			new RotationPosition(-105),
			new RotationPosition(-90),
			new RotationPosition(-75),
			new RotationPosition(-60),
			new RotationPosition(-45),
			new RotationPosition(-30),
			new RotationPosition(-15)
		}.AsReadOnly();

        /// <summary>
        /// Keeps only N/A, 0 and the quarter turns 90, 180 and -90.
        /// </summary>
        public static IReadOnlyCollection<RotationPosition> RotationLessPositions { get; } = new List<RotationPosition>
        {
            NARotationPosition,
            DefaultRotationPosition,
            new RotationPosition(90),
            new RotationPosition(180),
            new RotationPosition(-90)
        }.AsReadOnly();
    }
}
