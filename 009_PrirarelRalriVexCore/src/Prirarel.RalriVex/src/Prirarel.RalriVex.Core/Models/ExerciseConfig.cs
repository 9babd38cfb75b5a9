/*
 * Describes one exercise setup: joint, movement, position and laterality, the test type and
 * position ids, whether bar height, bar rotation, paddle and foot settings are shown or required
 * with their default ids, and display text and media references. Title prefers the configured Name
 * and otherwise builds one from the four enum descriptions.
 */
using System;
using System.Runtime.Serialization;
using Prirarel.RalriVex.Core.Models.Enums;

namespace Prirarel.RalriVex.Core.Models
{
    public class ExerciseConfig
    {
        public ExerciseConfig()
        {
        }

        public Joint Joint { get; set; }

        public Movement Movement { get; set; }

        public ExercisePosition Position { get; set; }

        public Laterality Laterality { get; set; }

        public Guid TestTypeId { get; set; }

        public Guid TestPositionId { get; set; }

        public bool BarHeightVisible { get; set; }

        public bool BarHeightRequired { get; set; }

        public int BarHeightDefaultId { get; set; }

        public bool BarRotationVisible { get; set; }

        public bool BarRotationRequired { get; set; }

        public long BarRotationDefaultId { get; set; }

        public bool PaddlePositionVisible { get; set; }

        public bool PaddlePositionRequired { get; set; }

        public long PaddlePositionDefaultId { get; set; }

        public bool FootPositionVisible { get; set; }

        public bool FootPositionRequired { get; set; }

        public long FootPositionDefaultId { get; set; }

        public string Name { get; set; }

        public string Instructions { get; set; }

        public string VideoThumbnail { get; set; }

        public string StreamingLocator { get; set; }

        /// <summary>
        /// Computed and left out of data-contract serialization.
        /// </summary>
        [IgnoreDataMember]
        public string Title
        {
            get
            {
                // A whitespace-only Name counts as missing, so the generated title is used
                // instead.
                if (!string.IsNullOrWhiteSpace(this.Name))
                {
                    return this.Name;
                }
                else
                {
                    // Joins the descriptions from the GetEnumDescription extension with single
                    // spaces, in the order joint, movement, position, laterality.
                    return Joint.GetEnumDescription() + " " +
                            Movement.GetEnumDescription()+ " " +
                            Position.GetEnumDescription()+ " " +
                            Laterality.GetEnumDescription();
                }
            }
        }
    }
}
