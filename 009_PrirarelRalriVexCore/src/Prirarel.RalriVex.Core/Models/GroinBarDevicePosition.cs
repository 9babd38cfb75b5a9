/*
 * Holds the bar, paddle, foot and rotation settings for one athlete and test, and resolves each
 * setting to an instance from that setting type's static list. The three constructors take the
 * settings as numeric IDs, as text positions, or as ready objects. Each constructor swaps in the
 * type's NA value when a lookup finds no match or an object is null. Every setter goes through the
 * base type's SetProperty. No constructor sets IsDefault, so it stays false until assigned.
 */
using System;
using System.Linq;

namespace Prirarel.RalriVex.Core.Models
{
    public class GroinBarDevicePosition: DevicePosition
    {
        private BarPosition barPosition;
        private FootPositionWithImage footPosition;
        private PaddlePosition paddlePosition;
        private RotationPosition rotationPosition;
        private Guid testPositionId;
        private Guid testTypeId;
        private bool isDefault;

        /// <summary>
        /// Leaves all four settings null and both IDs empty, so callers using this constructor must
        /// assign them themselves.
        /// </summary>
        public GroinBarDevicePosition()
        {
        }

        public GroinBarDevicePosition(Guid athleteId, Guid testTypeId, Guid testPositionId, int barPosition,
                                    long paddlePositionId, long footPositionId, long? rotationPositionId)
        {
            AthleteId = athleteId;
            TestTypeId = testTypeId;
            TestPositionId = testPositionId;
            this.barPosition = BarPosition.BarPositions.FirstOrDefault(x => x.BarPositionID == barPosition) ?? BarPosition.NABarPosition;
            this.paddlePosition = PaddlePosition.PaddlePositions.FirstOrDefault(x => x.PaddlePositionId == paddlePositionId) ?? PaddlePosition.NAPaddlePosition;
            this.footPosition = FootPositionWithImage.FootPositions.FirstOrDefault(x => x.FootPositionId == footPositionId) ?? FootPositionWithImage.NAFootPosition;
            // A null rotationPositionId yields DefaultRotationPosition. An ID that has a value but
            // matches no entry yields NARotationPosition instead. So a missing ID gives the
            // default, and an unknown ID gives NA.
            this.rotationPosition = rotationPositionId.HasValue ?RotationPosition.RotationPositions.FirstOrDefault(x => x.RotationPositionId == rotationPositionId.Value) ?? RotationPosition.NARotationPosition : RotationPosition.DefaultRotationPosition;
        }

        public GroinBarDevicePosition(Guid athleteId, Guid testTypeId, Guid testPositionId, int barPosition, string paddlePosition, string footPosition)
        {
            AthleteId = athleteId;
            TestTypeId = testTypeId;
            TestPositionId = testPositionId;
            this.barPosition = BarPosition.BarPositions.FirstOrDefault(x => x.BarPositionID == barPosition) ?? BarPosition.NABarPosition;
            // Matching uses string equality on Position, which is ordinal and case-sensitive. A
            // value that differs only in letter case finds no entry and falls back to
            // NAPaddlePosition.
            this.paddlePosition = PaddlePosition.PaddlePositions.FirstOrDefault(x => x.Position == paddlePosition) ?? PaddlePosition.NAPaddlePosition;
            this.footPosition = FootPositionWithImage.FootPositions.FirstOrDefault(x => x.Position == footPosition) ?? FootPositionWithImage.NAFootPosition;
            // This overload has no rotation input, so rotation is always NA here, unlike the ID
            // overload, which picks the default for a missing ID.
            this.rotationPosition = RotationPosition.NARotationPosition;
        }

        public GroinBarDevicePosition(Guid athleteId, Guid testTypeId, Guid testPositionId, BarPosition barPosition, PaddlePosition paddlePosition, FootPositionWithImage footPosition, RotationPosition rotationPosition)
        {
            AthleteId = athleteId;
            TestTypeId = testTypeId;
            TestPositionId = testPositionId;
            // Objects are stored as given, with no check against the static lists. Only a null
            // argument is replaced by the NA value.
            this.barPosition = barPosition ?? BarPosition.NABarPosition;
            this.paddlePosition = paddlePosition ?? PaddlePosition.NAPaddlePosition;
            this.footPosition = footPosition ?? FootPositionWithImage.NAFootPosition;
            this.rotationPosition = rotationPosition ?? RotationPosition.NARotationPosition;
        }

        public BarPosition BarPosition
        {
            get => barPosition;
            set => SetProperty(ref barPosition, value);
        }

        public FootPositionWithImage FootPosition
        {
            get => footPosition;
            set => SetProperty(ref footPosition, value);
        }
        public PaddlePosition PaddlePosition
        {
            get => paddlePosition;
            set => SetProperty(ref paddlePosition, value);
        }

        public RotationPosition RotationPosition
        {
            get => rotationPosition;
            set => SetProperty(ref rotationPosition, value);
        }

        public Guid TestPositionId
        {
            get => testPositionId;
            set => SetProperty(ref testPositionId, value);
        }

        public Guid TestTypeId
        {
            get => testTypeId;
            set => SetProperty(ref testTypeId, value);
        }
        public bool IsDefault
        {
            get => isDefault;
            set => SetProperty(ref isDefault, value);
        }
    }
}
