/*
 * Builds two video page addresses for an exercise configuration, and returns null whenever a
 * required input is missing.
 */
using System;
using Prirarel.RalriVex.Core.Models;
using V2019q2 = Prirarel.Groinbar.Core.DTO.V2019Q2;

namespace Prirarel.RalriVex.Core.Extensions
{
    public static class ExerciseConfigExtensions
    {
        public static string GetAmpVideoPageUri(this ExerciseConfig exerciseConfig)
        {
            if(exerciseConfig?.StreamingLocator == null)
            {
                return null;
            }

            // The streaming locator becomes the url query value with autoplay on, and the whole
            // string is escaped afterwards.
            return Uri.EscapeUriString($"https://aka.ms/azuremediaplayer?url={exerciseConfig.StreamingLocator}&autoplay=true");
        }

        public static string GetHubVideoPageUri(this ExerciseConfig exerciseConfig, Models.Environment environment)
        {
            if(exerciseConfig == null || environment == null)
            {
                return null;
            }

            V2019q2::Movement movementDto = exerciseConfig.Movement.ToMovementDTO();
            // The cast keeps the numeric value of Laterality, and interpolating the two DTO values
            // writes their names into the path segments after the hub address.
            V2019q2::Laterality lateralityDto = (V2019q2::Laterality)exerciseConfig.Laterality;

            return $"{environment.HubUri}/app/video/testTypeId/{exerciseConfig.TestTypeId}/testPositionId/{exerciseConfig.TestPositionId}/movement/{movementDto}/laterality/{lateralityDto}";
        }
    }
}
