/*
 * Turns a device position into display text, and checks whether a set of positions equals an
 * exercise configuration's defaults. ToInfoString adds the bar, rotation, paddle and foot settings
 * in that fixed order. It adds each one only when it is non-empty and the configuration shows it.
 * It then adds an optional localized default marker and joins the parts.
 */
using System.Collections.Generic;
using Prirarel.RalriVex.Core.Helpers;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Extensions
{
    public static class GroinBarDevicePositionExtensions
    {
        #region internal

        /// <summary>
        /// Outputs the physical device position settings, optionally including the rotational angle,
        /// joined by the given separator.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="includeRotation"></param>
        /// <returns></returns>
        public static string ToInfoString(this GroinBarDevicePosition position, bool includeRotation, bool includeDefault, ExerciseConfig exerciseConfig, string joiner = " ")
        {
            if (position == null)
            {
                return string.Empty;
            }

            var groinBarFootPosition = position.FootPosition?.Position;
            var groinBarBarPosition = position.BarPosition?.Position;
            var groinBarPaddlePosition = position.PaddlePosition?.Position;
            var rotationPosition = position.RotationPosition?.Position;

            // The capacity of 5 matches the most parts that can be added: four settings and the
            // default marker.
            var parts = new List<string>(5);

            if (!string.IsNullOrEmpty(groinBarBarPosition))
            {
                // A null exerciseConfig shows every setting; with a configuration, each part is
                // shown only when its matching Visible flag is set.
                if (exerciseConfig == null || exerciseConfig.BarHeightVisible)
                {
                    parts.Add(groinBarBarPosition);
                }
            }

            if (includeRotation && !string.IsNullOrEmpty(rotationPosition))
            {
                if (exerciseConfig == null || exerciseConfig.BarRotationVisible)
                {
                    parts.Add(rotationPosition);
                }
            }

            if (!string.IsNullOrEmpty(groinBarPaddlePosition))
            {
                if (exerciseConfig == null || exerciseConfig.PaddlePositionVisible)
                {
                    parts.Add(groinBarPaddlePosition);
                }
            }

            if (!string.IsNullOrEmpty(groinBarFootPosition))
            {
                if (exerciseConfig == null || exerciseConfig.FootPositionVisible)
                {
                    parts.Add(groinBarFootPosition);
                }
            }

            // Example: bar "5", rotation "B", paddle "3", foot "2", includeRotation true, a null
            // configuration, a default position and includeDefault true give "5 B 3 2 (Default)"
            // with the default joiner, if the resource text is "Default".
            if (includeDefault && position.IsDefault)
            {
                parts.Add($"({StringUtils.GetAppResourceString("Default", "Default")})");
            }

            return string.Join(joiner, parts);
        }

        #endregion internal
        #region public

        public static bool IsDefaultPosition(this ExerciseConfig config, BarPosition barPosition, RotationPosition barRotation, PaddlePosition paddlePosition, FootPositionWithImage footPosition)
        {
            // Any null argument makes the answer false instead of throwing; otherwise all four
            // identifiers must equal the configuration's default identifiers.
            if (config == null || barPosition == null || barRotation == null || paddlePosition == null || footPosition == null)
            {
                return false;
            }
            return
                barPosition.BarPositionID == config.BarHeightDefaultId &&
                barRotation.RotationPositionId == config.BarRotationDefaultId &&
                paddlePosition.PaddlePositionId == config.PaddlePositionDefaultId &&
                footPosition.FootPositionId == config.FootPositionDefaultId;
        }

        #endregion public
    }
}
