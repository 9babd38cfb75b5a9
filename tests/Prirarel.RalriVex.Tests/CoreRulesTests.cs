/*
 * Checks the core's rules directly, with no container or cloud. These are an exercise's force
 * target zone, work target and progress, the dominant side and ratio of a force pair, the
 * permission flags' extension checks, and impulse and rate of force development over a force
 * trace. Each test builds its inputs by hand and traces known numbers through the rule.
 */
using System;
using System.Linq;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;
using Xunit;

namespace Prirarel.RalriVex.Tests
{
    public class CoreRulesTests
    {
        /// <summary>
        /// With the defaults the goal is 200 and the tolerance 10 in the given unit. The Manual
        /// target makes the exercise itself fix the goal; Max leaves it to come from history, as
        /// the first test shows.
        /// </summary>
        private static ExerciseItem Exercise(ForceTarget target = ForceTarget.Manual, string toleranceUnit = "%", int reps = 2) =>
            new ExerciseItem(Joint.Hip, Movement.Adduction, ExercisePosition.Supine, Laterality.Bilateral, reps, target, 200, "N", 0.75, 10,
                toleranceUnit, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5), null, false, false);

        private static RawForceDataExtended Sample(double force) =>
            new RawForceDataExtended { InnerLeftForce = force, InnerRightForce = force };

        [Fact]
        public void Force_target_zone_is_the_goal_plus_minus_the_tolerance_and_needs_a_goal()
        {
            var percent = Exercise();
            Assert.True(ExerciseItem.GetTargetIgnoreMovement(percent, out var low, out var high));
            // With % the tolerance is a share of the goal, so 200 ± 10 % gives 180 to 220. With N
            // it is absolute, so 200 ± 10 gives 190 to 210.
            Assert.Equal((180d, 220d), (low, high));
            Assert.Equal((190d, 210d), (Exercise(toleranceUnit: "N").TargetLow, Exercise(toleranceUnit: "N").TargetHigh));
            Assert.Equal(200d * 50 * 3 * 2 * 2, percent.WorkTarget);

            var fromHistory = Exercise(ForceTarget.Max);
            Assert.False(fromHistory.IsActualForceGoalValid);
            // Without a valid goal there is no zone, and the work target is 0.
            Assert.False(ExerciseItem.GetTargetIgnoreMovement(fromHistory, out _, out _));
            Assert.Equal(0d, fromHistory.WorkTarget);
        }

        [Fact]
        public void Exercise_needs_a_second_in_the_zone_to_start_and_is_done_after_its_reps()
        {
            var exercise = Exercise();
            // PeekProgress keeps its count across calls. One sample below the zone and then 49
            // inside it return false; the 50th sample inside the zone (215 N, within 180 to 220)
            // returns true.
            Assert.False(exercise.PeekProgress(new[] { Sample(100) }));
            Assert.False(exercise.PeekProgress(Enumerable.Repeat(Sample(200), 49)));
            Assert.True(exercise.PeekProgress(new[] { Sample(215) }));

            Assert.False(exercise.IsRepDone);
            // Setting the repetition index to the reps count (2) by hand marks both the rep and
            // the exercise as done.
            exercise.ExerciseProgress.RepetitionIndex = 2;
            Assert.True(exercise.IsRepDone && exercise.IsCompleted);
            Assert.Equal(2, exercise.RepIndex);
        }

        [Fact]
        public void New_exercise_is_invalid_until_its_movement_is_chosen()
        {
            var exercise = NordBordExerciseItemExtension.NewExerciseItem();
            Assert.Equal(1, exercise.ErrorCount);
            Assert.NotEmpty(exercise[nameof(ExerciseItem.Movement)]);
            // Choosing a movement clears the only error. The copy constructor then takes the joint
            // from the movement, so Nordic gives Knee.
            exercise.Movement = Movement.Nordic;
            Assert.Equal(0, exercise.ErrorCount);
            Assert.Equal(Joint.Knee, new ExerciseItem(exercise).Joint);
        }

        [Fact]
        public void Data_pair_dominant_side_and_ratio()
        {
            var pair = new DataPair(100, 80);
            // The ratio is the difference over the larger side. (100 − 80) / 100 = 0.2 with left
            // dominant; after Right = 125, (125 − 100) / 125 = 0.2 with right dominant. Equal
            // sides give Both and 0.
            Assert.Equal((Side.Left, 0.2), (pair.Dominant, Math.Round(pair.Ratio, 4)));
            pair.Right = 125;
            Assert.Equal((Side.Right, 0.2), (pair.Dominant, Math.Round(pair.Ratio, 4)));
            Assert.Equal((Side.Both, 0d), (new ForceSet(50, 50).Dominant, new ForceSet(50, 50).Ratio));
        }

        [Fact]
        public void Write_delete_and_admin_permissions_need_read()
        {
            // Write, delete and admin count only together with Read. Delete also needs Write, as
            // the Read|Delete case returns false.
            Assert.True((PermissionAccess.Read | PermissionAccess.Write).HasWritePermission());
            Assert.False(PermissionAccess.Write.HasWritePermission());
            Assert.False((PermissionAccess.Read | PermissionAccess.Delete).HasDeletePermission());
            Assert.True((PermissionAccess.Read | PermissionAccess.Write | PermissionAccess.Delete).HasDeletePermission());
            Assert.False(PermissionAccess.Admin.HasAdminPermission());
            Assert.True(PermissionLevel.Global.HasGlobalPermission() && !PermissionLevel.Group.HasGlobalPermission());
        }

        [Fact]
        public void Impulse_sums_the_force_over_time_above_the_threshold()
        {
            var trace = new double[] { 0, 100, 100, 0, -200, 0 };
            Assert.Equal(8d, trace.CalculateImpulse(50, true, 50));
            Assert.Equal(8d, trace.CalculateImpulse(0.5, false, 50));
            Assert.Equal(4d, trace.CalculateImpulse(0.6, false, 50));
            // A low absolute threshold gives NaN instead of a sum, so callers have to check for
            // NaN.
            Assert.True(double.IsNaN(trace.CalculateImpulse(10, true, 50)));
        }

        [Fact]
        public void Rate_of_force_development_is_the_force_reached_200_ms_after_the_start_per_second()
        {
            var trace = Enumerable.Repeat(0d, 20).Concat(new[] { 100d, 200, 300, 400 }).Concat(Enumerable.Repeat(500d, 30));
            // The trace rises from the 21st sample and holds 500 from the 24th, so the force
            // reached 200 ms after the start lies on the plateau.
            Assert.Equal(2500d, trace.CalculateRFD(50, 200)); // 500 N in 0.2 s
        }
    }
}
