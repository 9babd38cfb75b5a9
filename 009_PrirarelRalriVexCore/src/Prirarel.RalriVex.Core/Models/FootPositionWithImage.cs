namespace Prirarel.RalriVex.Core.Models
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Represents a foot position with its image.
    /// </summary>
    public class FootPositionWithImage
    {
        /// <summary>
        /// Gets the n a foot position.
        /// </summary>
        /// <value>The n a foot position.</value>
        public static FootPositionWithImage NAFootPosition { get; } = new FootPositionWithImage(0, "N/A");

        /// <summary>
        /// Gets the foot positions.
        /// </summary>
        /// <value>The foot positions.</value>
        public static IReadOnlyCollection<FootPositionWithImage> FootPositions { get; } = new List<FootPositionWithImage>
                                                                                              {
                                                                                                  NAFootPosition,
                                                                                                  new FootPositionWithImage(1, "Circle"),
                                                                                                  new FootPositionWithImage(2, "Crescent"),
                                                                                                  new FootPositionWithImage(3, "Triangle"),
                                                                                                  new FootPositionWithImage(4, "Square"),
                                                                                                  new FootPositionWithImage(5, "Bar"),
                                                                                                  new FootPositionWithImage(6, "Diamond"),
                                                                                                  new FootPositionWithImage(7, "Cross"),
                                                                                                  new FootPositionWithImage(8, "Star")
                                                                                              }.AsReadOnly();

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>The position.</value>
        public string Position { get; set; }

        /// <summary>
        /// Gets or sets the foot position identifier.
        /// </summary>
        /// <value>The foot position identifier.</value>
        public long FootPositionId { get; set; }

        /// <summary>
        /// Gets or sets the image.
        /// </summary>
        /// <value>The image.</value>
        public string Image { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is na foot position.
        /// </summary>
        /// <value><c>true</c> if this instance is na foot position; otherwise, <c>false</c>.</value>
        public bool IsNAFootPosition => this.FootPositionId <= 0 || this.FootPositionId >= 9;

        /// <summary>
        /// Gets the foot positions.
        /// </summary>
        /// <param name="isBarFrameAttached">if set to <c>true</c> [is bar frame attached].</param>
        /// <returns>ObservableCollection&lt;FootPositionWithImage&gt;.</returns>
        public static ObservableCollection<FootPositionWithImage> GetFootPositions(bool isBarFrameAttached = true)
        {
            // Each call returns a new collection, so callers can add or remove entries without
            // touching the shared static list; the items are the same shared instances. Without a
            // bar frame, only the N/A entry is offered.
            return isBarFrameAttached ? new ObservableCollection<FootPositionWithImage>(FootPositions) : new ObservableCollection<FootPositionWithImage>() { NAFootPosition };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FootPositionWithImage"/> class.
        /// </summary>
        public FootPositionWithImage()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FootPositionWithImage"/> class.
        /// </summary>
        /// <param name="footPositionId">The foot position identifier.</param>
        /// <param name="footPosition">The foot position.</param>
        public FootPositionWithImage(long footPositionId, string footPosition)
            : this()
        {
            // FootPositionId must be set before Image is built, because IsNAFootPosition reads it.
            this.FootPositionId = footPositionId;
            // A null name throws ArgumentNullException; the name also becomes part of the image
            // path.
            this.Position = footPosition ?? throw new ArgumentNullException(nameof(footPosition));
            // Ids outside 1 to 8 count as N/A and get no image. For example, id 4 "Square" maps to
            // ".../Assets/Images/FootPosition/Square.png". Image is fixed here and does not follow
            // later changes to Position or FootPositionId.
            this.Image = this.IsNAFootPosition ? null : "pack://application:,,,/Prirarel.RalriVex.Core;component/Assets/Images/FootPosition/" + footPosition + ".png";
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString() => $"{this.Position}{(string.IsNullOrEmpty(this.Description) ? null : " (" + this.Description + ")")}";
    }
}
