/*
 * Checks test type items and ids against the fixed test types in TestConstants, and works out
 * which paddle sides a test uses. The default and custom checks compare ids, except the custom
 * NordBord check, which compares the name only. The dyno and neck checks accept either a matching
 * id or a name that matches ignoring case. IsOneForce builds on those checks and on
 * PaddlesAreActive. FixupTestType overwrites an item with the dyno constant when the item is
 * recognised as dyno but has no active paddles.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using Prirarel.RalriVex.Core.Constants;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;

namespace Prirarel.RalriVex.Core.Extensions
{
    public static class TestTypeExtensions
    {
        /// <summary>
        /// Throws on a null item because its Id is read directly.
        /// </summary>
        public static bool IsDefaultNordBordTestType(this TestTypeItem item)
        {
            return TestConstants.NordBordDefaultTestTypeIds.Contains(item.Id);
        }

        public static bool IsDefaultNordBordTestTypeId(this Guid testTypeId)
        {
            return TestConstants.NordBordDefaultTestTypeIds.Contains(testTypeId);
        }

        public static bool IsDefaultGroinBarTestType(this TestTypeItem item)
        {
            return TestConstants.GroinBarDefaultTestTypeIds.Contains(item.Id);
        }

        public static bool IsDefaultGroinBarTestTypeId(this Guid testTypeId)
        {
            return TestConstants.GroinBarDefaultTestTypeIds.Contains(testTypeId);
        }

        public static bool IsDynoTestId(this Guid id)
        {
            return id == TestConstants.DynoTest.Id;
        }

        public static bool IsCustomGroinBarTestId(this Guid id)
        {
            return id == TestConstants.CustomGroinBarTest.Id;
        }

        public static bool IsCustomNordBordTestType(this TestTypeItem item)
        {
            // Matches on name only, ignoring case; a null item or a null name gives false.
            return item?.Name?.Equals(TestConstants.CustomNordBordTest.Name, StringComparison.OrdinalIgnoreCase) == true;
        }

        public static bool IsDynoTestType(this TestTypeItem item)
        {
            // An item whose Id is the empty Guid is never treated as dyno, even when its name
            // matches.
            return item != null && item.Id != default && (TestConstants.DynoTest.Id == item.Id || TestConstants.DynoTest.Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase));
        }

        public static bool IsNeckExtensionTestType(this TestTypeItem item)
        {
            return item != null && item.Id != default && (TestConstants.NeckExtensionTest.Id == item.Id || TestConstants.NeckExtensionTest.Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase));
        }

        public static bool IsNeckFlexionTestType(this TestTypeItem item)
        {
            return item != null && item.Id != default && (TestConstants.NeckFlexionTest.Id == item.Id || TestConstants.NeckFlexionTest.Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns true only for the neck extension and neck flexion types, which report the
        /// outer-left side. Every other case returns false and reports the sides to use; for
        /// example, inner paddles active and outer inactive gives InnerLeft | InnerRight.
        /// </summary>
        public static bool IsOneForce(this TestTypeItem testType, out PaddleSide paddleSide)
        {
            if (testType != null)
            {
                if (testType.IsDynoTestType())
                {
                    paddleSide = PaddleSide.InnerLeft | PaddleSide.InnerRight;
                    return false;
                }
                else if (testType.IsNeckExtensionTestType() || testType.IsNeckFlexionTestType())
                {
                    paddleSide = PaddleSide.OuterLeft;
                    return true;
                }
                else if (testType.PaddlesAreActive())
                {
                    paddleSide = (testType.InnerPaddlesAreActive ? PaddleSide.InnerLeft | PaddleSide.InnerRight : PaddleSide.None) | (testType.OuterPaddlesAreActive ? PaddleSide.OuterLeft | PaddleSide.OuterRight : PaddleSide.None);
                    return false;
                }
            }

            // A null test type, or one that is neither dyno nor neck and has no active paddles,
            // gets all four sides.
            paddleSide = PaddleSide.InnerLeft | PaddleSide.InnerRight | PaddleSide.OuterLeft | PaddleSide.OuterRight;
            return false;
        }

        /// <summary>
        /// Overwrites self field by field with the members listed below, and throws if either
        /// argument is null.
        /// </summary>
        public static void CopyFrom(this TestTypeItem self, TestTypeItem from)
        {
            self.Id = from.Id;
            self.TestTypeID = from.TestTypeID;
            self.ModeID = from.ModeID;
            self.Name = from.Name;
            self.Language = from.Language;
            self.WithBarAndFrame = from.WithBarAndFrame;
            self.InnerPaddlesAreActive = from.InnerPaddlesAreActive;
            self.OuterPaddlesAreActive = from.OuterPaddlesAreActive;

            self.InnerLeftDescription = from.InnerLeftDescription;
            self.InnerRightDescription = from.InnerRightDescription;
            self.OuterLeftDescription = from.OuterLeftDescription;
            self.OuterRightDescription = from.OuterRightDescription;
        }

        public static bool PaddlesAreActive(this TestTypeItem testType)
        {
            return testType.InnerPaddlesAreActive || testType.OuterPaddlesAreActive;
        }

        public static T FixupTestType<T>(this T testType) where T : TestTypeItem
        {
            // Mutates the item in place, taking every field that CopyFrom handles from the dyno
            // constant, and returns the same instance.
            if (!testType.PaddlesAreActive() && testType.IsDynoTestType())
            {
                testType.CopyFrom(TestConstants.DynoTest);
            }

            return testType;
        }

        public static IEnumerable<T> FixupTestTypes<T>(this IEnumerable<T> testTypes) where T : TestTypeItem
        {
            // Lazy: items are changed only when the result is enumerated, and again on each
            // enumeration.
            return testTypes.Select(t => t.FixupTestType());
        }

        public static void EnsureTestPositions(this TestTypeWithPositionItem testType)
        {
            // An existing collection is left untouched, and a null testType is ignored.
            if (testType != null && testType.TestPositions == null)
            {
                testType.TestPositions = new ObservableCollection<TestPositionItem>();
            }
        }

        public static FlattenedTestTypeWithPositionItem FindTestTypeWithPosition(this ExerciseConfig exerciseConfig, IEnumerable<FlattenedTestTypeWithPositionItem> source)
        {
            // A match needs both the test type id and the test position id. A null config or null
            // source gives null, and among duplicates the first match wins.
            return exerciseConfig is null
                ? null
                : source?.FirstOrDefault(s => s.Id == exerciseConfig.TestTypeId && s.TestPositionId == exerciseConfig.TestPositionId);
        }
    }
}
