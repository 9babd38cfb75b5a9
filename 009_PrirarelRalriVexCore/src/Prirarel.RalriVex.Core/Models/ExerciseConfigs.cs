/*
 * Holds a versioned set of exercise configurations; the constructor copies the given sequence into
 * a read-only list, and IsValid reports whether at least one config is present.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Prirarel.RalriVex.Core.Models
{
    public class ExerciseConfigs
    {
        public ExerciseConfigs(int version, IEnumerable<ExerciseConfig> configs)
        {
            Version = version;
            // ToList snapshots the sequence, so later changes to the source or a deferred query do
            // not reach Configs; a null input stays null, and IsValid then reports false.
            Configs = configs != null ? configs.ToList().AsReadOnly() : null;
        }

        /// <summary>
        /// The parameterless form gives version 0 and null Configs, so IsValid stays false until
        /// Configs is assigned.
        /// </summary>
        public ExerciseConfigs() : this(0, null)
        {
        }

        public int Version { get; set; }

        public IReadOnlyList<ExerciseConfig> Configs { get; set; }

        /// <summary>
        /// Computed from Configs and left out of data-contract serialization.
        /// </summary>
        [IgnoreDataMember]
        public bool IsValid => Configs != null && Configs.Count > 0;
    }
}
