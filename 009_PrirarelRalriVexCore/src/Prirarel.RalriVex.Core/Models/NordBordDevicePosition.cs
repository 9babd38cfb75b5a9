/*
 * Holds the knee position and test type for this device position, with both setters raising
 * notifications through the base type's SetProperty. Knee starts null, not KneePositionItem.NA.
 */
using System;

namespace Prirarel.RalriVex.Core.Models
{
    public class NordBordDevicePosition : DevicePosition
    {
        private KneePositionItem knee;
        private Guid testTypeId;

        public NordBordDevicePosition()
        {
        }

        public KneePositionItem Knee
        {
            get => knee;
            set => SetProperty(ref knee, value);
        }
        public Guid TestTypeId
        {
            get => testTypeId;
            set => SetProperty(ref testTypeId, value);
        }

    }
}
