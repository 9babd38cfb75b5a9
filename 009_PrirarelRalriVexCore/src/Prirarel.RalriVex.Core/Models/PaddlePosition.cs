/*
 * Describes a paddle position as an id, a short code and an optional description, and keeps a
 * fixed read-only table of them whose first entry, id 0, is the N/A position. GetPaddlePositions
 * offers either that whole table or only N/A, depending on whether a bar frame is attached.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;

namespace Prirarel.RalriVex.Core.Models
{
    public class PaddlePosition
    {
        public PaddlePosition()
        {
        }

        public PaddlePosition(long paddlePositionId, string position, string description = default) :
            this()
        {
            PaddlePositionId = paddlePositionId;
            // A null position code is rejected; the description may be null.
            Position = position ?? throw new ArgumentNullException(nameof(position));
            Description = description;
        }

        public static PaddlePosition NAPaddlePosition { get; } = new PaddlePosition(0, "N/A");

        public static IReadOnlyCollection<PaddlePosition> PaddlePositions { get; } = new List<PaddlePosition>()
        {
            NAPaddlePosition,
            new PaddlePosition(1, "F", "Flat"),
            new PaddlePosition(2, "N", "Narrow"),
            new PaddlePosition(3, "S", "Small"),
            new PaddlePosition(4, "M", "Medium"),
            new PaddlePosition(5, "L", "Large"),
            new PaddlePosition(6, "XL", "X-Large"),
            new PaddlePosition(7, "XXL", "XX-Large")
        }.AsReadOnly();

        public string Description { get; set; }

        public long PaddlePositionId { get; set; }

        public string Position { get; set; }

        /// <summary>
        /// Ids outside 1 to 7, the range used by the table's real entries, all count as N/A.
        /// </summary>
        public bool IsNAPaddlePosition => PaddlePositionId <= 0 || PaddlePositionId >= 8;

        /// <summary>
        /// Each call returns a new collection, so callers may change it without affecting the
        /// shared table.
        /// </summary>
        public static ObservableCollection<PaddlePosition> GetPaddlePositions(bool isBarFrameAttached = true)
        {
            return !isBarFrameAttached
                ? new ObservableCollection<PaddlePosition>() { NAPaddlePosition }
                : new ObservableCollection<PaddlePosition>(PaddlePositions);
        }

        /// <summary>
        /// Appends the description in parentheses when present, for example "F (Flat)", otherwise
        /// the bare code such as "N/A".
        /// </summary>
        public override string ToString()
        {
            return Position +
                (string.IsNullOrEmpty(Description) ?
                default(string) :
                $" ({Description})");
        }

    }
}
