/*
 * Numbers regions from 1, so default(AzureRegion), which is 0, matches no member; descriptions
 * hold display names.
 */
using System.ComponentModel;

namespace Prirarel.Cloud.Core.Models.Models
{
    public enum AzureRegion
    {
        [Description("Australia")]
        AustraliaEast = 1,

        [Description("West Europe")] WestEurope = 2,

        [Description("East United States")] EastUnitedStates = 3
    }
}
