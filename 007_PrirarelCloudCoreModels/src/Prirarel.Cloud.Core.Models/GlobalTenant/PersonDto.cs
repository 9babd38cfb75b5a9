/*
 * Carries a person identifier as a string plus its last modification time.
 */
using System;

namespace Prirarel.Cloud.Core.Models.GlobalTenant
{
    public class PersonDto
    {
        public string Id { get; set; }

        public DateTime ModifiedUTC { get; set; }
    }
}
