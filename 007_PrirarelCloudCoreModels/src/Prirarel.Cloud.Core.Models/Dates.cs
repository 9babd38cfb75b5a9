/*
 * Holds a minimum and a maximum DateTime as shared static fields, both created with
 * DateTimeKind.Utc.
 */
using System;

namespace Prirarel.Cloud.Core.Models
{
    public class Dates
    {
        public static DateTime MinimumDateUtc =
            new DateTime(1754, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static DateTime MaximumDateUtc =
            new DateTime(9998, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    }
}
