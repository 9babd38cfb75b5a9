/*
 * Joins a test type with one test position into a single bindable row, exposing the position's id,
 * name and description as flat properties. Writing any flat property first creates a position if
 * there is none, then raises notices for that property, the whole position and the shortened name.
 * Replacing the position raises notices for every derived property. ToString combines the type and
 * position names for display without showing the same name twice.
 */
using System;
using System.Linq;
using Prism.Mvvm;

namespace Prirarel.RalriVex.Core.Models
{
    public class FlattenedTestTypeWithPositionItem : TestTypeItem
    {
        public FlattenedTestTypeWithPositionItem(){ }

        public FlattenedTestTypeWithPositionItem(TestTypeItem testTypeItem, TestPositionItem testPositionItem) : base(testTypeItem)
        {
            // Stores a new TestPositionItem built from the given one, so this row does not keep
            // the caller's instance.
            testPosition = testPositionItem == null ? null : new TestPositionItem(testPositionItem);
        }

        private TestPositionItem testPosition;
        public TestPositionItem TestPosition
        {
            get => testPosition;
            set
            {
                SetProperty(ref testPosition, value);
                RaisePropertyChanged(nameof(TestPositionId));
                RaisePropertyChanged(nameof(TestPositionName));
                RaisePropertyChanged(nameof(TestPositionDescription));
                RaisePropertyChanged(nameof(TestPositionNameShortened));
            }
        }

        public Guid TestPositionId
        {
            get => testPosition?.Id ?? Guid.Empty;
            set
            {
                // The flat setters write into the position object directly rather than through
                // TestPosition, so they raise TestPosition's notice themselves.
                if (testPosition == null)
                    testPosition = new TestPositionItem();
                testPosition.Id = value;
                RaisePropertyChanged(nameof(TestPositionId));
                RaisePropertyChanged(nameof(TestPosition));
                RaisePropertyChanged(nameof(TestPositionNameShortened));
            }
        }

        public string TestPositionName
        {
            get => testPosition?.Name;
            set
            {
                if (testPosition == null)
                    testPosition = new TestPositionItem();
                testPosition.Name = value;
                RaisePropertyChanged(nameof(TestPositionName));
                RaisePropertyChanged(nameof(TestPosition));
                RaisePropertyChanged(nameof(TestPositionNameShortened));
            }
        }

        public string TestPositionDescription
        {
            get => testPosition?.Description;
            set
            {
                if (testPosition == null)
                    testPosition = new TestPositionItem();
                testPosition.Description = value;
                RaisePropertyChanged(nameof(TestPositionDescription));
                RaisePropertyChanged(nameof(TestPosition));
                RaisePropertyChanged(nameof(TestPositionNameShortened));
            }
        }

        [System.Runtime.Serialization.IgnoreDataMember]
        public string TestPositionNameShortened
        {
            get
            {
                var name = testPosition?.Name;
                if (string.IsNullOrEmpty(name))
                    return null;
                // Keeps the text after the last dash, trimmed. "Supine - Hip 90" splits into
                // "Supine " and " Hip 90" and yields "Hip 90". A name without a dash comes back
                // whole and trimmed, and a name made only of dashes yields null.
                var names = name.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                if (names == null)
                    return null;
                return names.LastOrDefault()?.Trim();
            }
        }

        /// <summary>
        /// Not serialized, because of IgnoreDataMember; its setter notifies bindings only when the
        /// reference changes.
        /// </summary>
        private System.Collections.Generic.IReadOnlyCollection<ExerciseConfig> exerciseConfigs;
        [System.Runtime.Serialization.IgnoreDataMember]
        public System.Collections.Generic.IReadOnlyCollection<ExerciseConfig> ExerciseConfigs
        {
            get => exerciseConfigs;
            set => SetProperty(ref exerciseConfigs, value);
        }

        public override string ToString()
        {
            // A position with the same id, or exactly the same name, shows the type name alone. A
            // position name that starts with the type name, such as "Squat Deep" under "Squat", is
            // shown as it is. Otherwise the two are joined, as in "Squat - Narrow", or the type
            // name stands alone when there is no position name.
            if(Id == TestPositionId || Name.Equals(TestPositionName, StringComparison.Ordinal))
                return Name;
            if(TestPositionName?.StartsWith(Name) ?? false)
                return TestPositionName;
            return Name + (string.IsNullOrEmpty(TestPositionName) ? string.Empty : " - " + TestPositionName);
        }
    }
}
