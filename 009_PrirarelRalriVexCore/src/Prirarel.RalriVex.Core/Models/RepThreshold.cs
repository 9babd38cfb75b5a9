/*
 * Holds a static, read-only table that maps test type ids to an integer RepDetection value, where
 * each entry also has its own numeric id. Lookups are left to callers, because the class has no
 * search method.
 */
using System;
using System.Collections.Generic;

namespace Prirarel.RalriVex.Core.Models
{
    public class RepThreshold
    {
        public int RepThresholdId { get; set; }
        public Guid TestTypeId { get; set; }
        public int RepDetection { get; set; }

        public RepThreshold()
        {

        }

        /// <summary>
        /// Only this class can replace the table. RepDetection is 150 for ids 1 to 6 and 75 for ids
        /// 14 to 21, and entry 6 sets no TestTypeId.
        /// </summary>
        public static IReadOnlyCollection<RepThreshold> Collection { get; private set; }
            = new List<RepThreshold>()
            {
                new RepThreshold(){RepThresholdId = 1,TestTypeId = new Guid("596a6004-553f-4afa-aef0-1474903b462e"),RepDetection = 150},
                new RepThreshold(){RepThresholdId = 2,TestTypeId = new Guid("10b32f53-25f2-4958-8836-ac4e23f82c9c"),RepDetection = 150},
                new RepThreshold(){RepThresholdId = 3,TestTypeId = new Guid("f9755ba4-17cf-4c47-9c3d-a8995905073d"),RepDetection = 150},
                new RepThreshold(){RepThresholdId = 4,TestTypeId = new Guid("1ccf7d5f-307d-4d1f-9fb3-1d8a9878d94a"),RepDetection = 150},
                new RepThreshold(){RepThresholdId = 5,TestTypeId = new Guid("f4c7fec5-b7f8-4817-ac1e-e3850f790ec6"),RepDetection = 150},
                new RepThreshold(){RepThresholdId = 6,RepDetection = 150},
                new RepThreshold(){RepThresholdId = 14,TestTypeId = new Guid("fa9eef53-f8a3-4257-9d59-6533443513be"),RepDetection = 75},
                new RepThreshold(){RepThresholdId = 15,TestTypeId = new Guid("d1fb9cc4-cf1d-438c-9f13-950703cb785c"),RepDetection = 75},
                new RepThreshold(){RepThresholdId = 16,TestTypeId = new Guid("ba1e83a5-b500-414e-bd6b-1173958618c2"),RepDetection = 75},
                new RepThreshold(){RepThresholdId = 17,TestTypeId = new Guid("e5ae04e8-78bd-45fe-9599-7579b9a50ceb"),RepDetection = 75},
                new RepThreshold(){RepThresholdId = 18,TestTypeId = new Guid("da4b822b-1073-4233-97d8-c1257c992be5"),RepDetection = 75},
                new RepThreshold(){RepThresholdId = 19,TestTypeId = new Guid("4799324e-4801-40dd-bcbf-4b132134d4cc"),RepDetection = 75},
                new RepThreshold(){RepThresholdId = 20,TestTypeId = new Guid("ec521c9a-2695-4df2-9a8c-dbcf6aaf1557"),RepDetection = 75},
                new RepThreshold(){RepThresholdId = 21,TestTypeId = new Guid("9d6a2d9b-08f1-41d4-a5ff-253afc68b1a9"),RepDetection = 75},
            }.AsReadOnly();

    }
}
