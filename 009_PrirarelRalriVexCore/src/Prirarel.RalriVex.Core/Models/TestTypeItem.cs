/*
 * A bindable, self-validating description of a test type: its name, language, whether bar and
 * frame are used, which paddle sets are active and a text label for each inner and outer side.
 * Setters go through Prism's SetProperty, so bindings are notified only on real changes, and the
 * side labels also notify the derived InnerDescription and OuterDescription. IDataErrorInfo is
 * served by the indexer, which checks one property at a time and returns localized messages. It is
 * also served by Error, which joins the messages for six of those properties. A copy constructor
 * and an id that the setter never leaves empty support duplicating items.
 */
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using Prirarel.RalriVex.Core.Helpers;
using Prirarel.RalriVex.Core.Models.Enums;

namespace Prirarel.RalriVex.Core.Models
{
    public class TestTypeItem : BindableBase, IDataErrorInfo
    {
        #region private members

        private Guid id;
        private int testTypeID;
        private int modeID;
        private string name;
        private Language language;
        private bool withBarAndFrame;
        private bool innerPaddlesAreActive;
        private bool outerPaddlesAreActive;
        private string innerLeftDescription;
        private string innerRightDescription;
        private string outerLeftDescription;
        private string outerRightDescription;

        #endregion private members

        /// <summary>
        /// A new item gets a fresh id, both paddle sets active and English as its language.
        /// </summary>
        public TestTypeItem()
        {
            id = Guid.NewGuid();
            innerPaddlesAreActive = true;
            outerPaddlesAreActive = true;
            language = Language.English;
        }

        /// <summary>
        /// Copies every field, including ModeID and TestTypeID, through the private constructor;
        /// because the Id setter replaces an empty id, a copy of an item from NewDummy gets a new,
        /// non-empty id.
        /// </summary>
        public TestTypeItem(TestTypeItem testTypeItem) : this(testTypeItem.id, testTypeItem.testTypeID, testTypeItem.modeID, testTypeItem.name, testTypeItem.language, testTypeItem.withBarAndFrame, testTypeItem.innerPaddlesAreActive, testTypeItem.outerPaddlesAreActive, testTypeItem.innerLeftDescription, testTypeItem.innerRightDescription, testTypeItem.outerLeftDescription, testTypeItem.outerRightDescription)
        {
        }

        /// <summary>
        /// this() runs first and sets the defaults, then each setter overwrites them, so an
        /// explicit false for a paddle set or another language replaces the default.
        /// </summary>
        private TestTypeItem(Guid id, int testTypeId, int modeId, string name, Language language, bool withBarAndFrame, bool innerPaddlesAreActive, bool outerPaddlesAreActive, string innerLeftDescription, string innerRightDescription, string outerLeftDescription, string outerRightDescription)
            : this()
        {
            Id = id;
            TestTypeID = testTypeId;
            ModeID = modeId;
            Name = name;
            Language = language;
            WithBarAndFrame = withBarAndFrame;
            InnerPaddlesAreActive = innerPaddlesAreActive;
            OuterPaddlesAreActive = outerPaddlesAreActive;
            InnerLeftDescription = innerLeftDescription;
            InnerRightDescription = innerRightDescription;
            OuterLeftDescription = outerLeftDescription;
            OuterRightDescription = outerRightDescription;
        }

        [Required]
        public Guid Id
        {
            get { return id; }
            set
            {
                // Setting Guid.Empty never stores it; a new GUID is stored and notified instead,
                // so Id stays non-empty unless the field is written directly.
                if (value == Guid.Empty)
                {
                    //if somebody tries to set emptyguid - make new guid instead;
                    SetProperty(ref id, Guid.NewGuid());
                }
                else
                {
                    SetProperty(ref id, value);
                }
            }
        }

        [Required]
        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        [Obsolete]
        public virtual int TestTypeID
        {
            get { return testTypeID; }
            set { SetProperty(ref testTypeID, value); }
        }

        public Language Language
        {
            get { return language; }
            set { SetProperty(ref language, value); }
        }

        public bool WithBarAndFrame
        {
            get { return withBarAndFrame; }
            set { SetProperty(ref withBarAndFrame, value); }
        }

        public bool InnerPaddlesAreActive
        {
            get { return innerPaddlesAreActive; }
            set { SetProperty(ref innerPaddlesAreActive, value); }
        }

        public bool OuterPaddlesAreActive
        {
            get { return outerPaddlesAreActive; }
            set { SetProperty(ref outerPaddlesAreActive, value); }
        }

        public string InnerLeftDescription
        {
            get { return innerLeftDescription; }
            // The callback runs only when the value changed, and it tells bindings that the
            // combined InnerDescription may have changed as well.
            set { SetProperty(ref innerLeftDescription, value, () => RaisePropertyChanged(nameof(InnerDescription))); }
        }

        public string InnerRightDescription
        {
            get { return innerRightDescription; }
            set { SetProperty(ref innerRightDescription, value, () => RaisePropertyChanged(nameof(InnerDescription))); }
        }

        public string OuterLeftDescription
        {
            get { return outerLeftDescription; }
            set { SetProperty(ref outerLeftDescription, value, () => RaisePropertyChanged(nameof(OuterDescription))); }
        }

        public string OuterRightDescription
        {
            get { return outerRightDescription; }
            set { SetProperty(ref outerRightDescription, value, () => RaisePropertyChanged(nameof(OuterDescription))); }
        }

        [IgnoreDataMember]
        public string InnerDescription
        {
            get
            {
                // Keeps the words shared by both labels, compared without case, once each, in the
                // order and spelling of the left label. Example: "Inner Left Squeeze" and "inner
                // Right squeeze" give "Inner Squeeze". A missing label counts as no words, so the
                // result is empty.
                var firstArray = InnerLeftDescription?.Split(' ') ?? new string[] { };
                var secondArray = InnerRightDescription?.Split(' ') ?? new string[] { };
                var intersection = firstArray.Intersect(secondArray, StringComparer.OrdinalIgnoreCase);
                return string.Join(" ", intersection);
            }
        }

        [IgnoreDataMember]
        public string OuterDescription
        {
            get
            {
                // This is the same word intersection as InnerDescription, applied to the outer
                // labels.
                var firstArray = OuterLeftDescription?.Split(' ') ?? new string[] { };
                var secondArray = OuterRightDescription?.Split(' ') ?? new string[] { };
                var intersection = firstArray.Intersect(secondArray, StringComparer.OrdinalIgnoreCase);
                return string.Join(" ", intersection);
            }
        }

        [IgnoreDataMember]
        public string Error
        {
            get
            {
                // Joins the non-empty indexer messages with ", ", so the result is empty when
                // Name, Language and the four side labels are valid; Id is not checked here.
                var msgs = ValidateTestType();
                var res = string.Join(", ", msgs);
                return res;
            }
        }
        internal int ModeID
        {
            get { return modeID; }
            set { SetProperty(ref modeID, value); }
        }

        [IgnoreDataMember]
        public string this[string columnName]
        {
            get
            {
                var isInvalid = false;
                // Names not listed here, such as WithBarAndFrame, are always reported as valid
                // with an empty message.
                switch (columnName)
                {
                    case nameof(Id):
                        isInvalid = Id == Guid.Empty;
                        break;
                    case nameof(InnerLeftDescription):
                        isInvalid = string.IsNullOrEmpty(InnerLeftDescription);
                        break;
                    case nameof(InnerRightDescription):
                        isInvalid = string.IsNullOrEmpty(InnerRightDescription);
                        break;
                    case nameof(Language):
                        isInvalid = !Language.IsDefined();
                        break;
                    case nameof(Name):
                        isInvalid = string.IsNullOrEmpty(Name);
                        break;
                    case nameof(OuterLeftDescription):
                        isInvalid = string.IsNullOrEmpty(OuterLeftDescription);
                        break;
                    case nameof(OuterRightDescription):
                        isInvalid = string.IsNullOrEmpty(OuterRightDescription);
                        break;
                }
                if (!isInvalid)
                {
                    return string.Empty;
                }
                // The message is looked up under InvalidTestTypeItem followed by the property
                // name, e.g. InvalidTestTypeItemName, and falls back to "Invalid Name".
                return StringUtils.GetAppResourceString("InvalidTestTypeItem" + columnName, "Invalid " + columnName);
            }
        }

        #region public

        public static TestTypeItem NewDummy()
        {
            // Writing the field directly bypasses the Id setter, so this is the only shown way to
            // get an item whose Id is Guid.Empty, which the indexer reports as invalid.
            return new TestTypeItem() { id = Guid.Empty };
        }

        public void RenewId()
        {
            Id = Guid.NewGuid();
        }

        public override string ToString()
        {
            return name;
        }

        #endregion public

        #region private

        private IReadOnlyCollection<string> ValidateTestType()
        {
            var parameters = new List<string>
            {
                this[nameof(Name)],
                this[nameof(Language)],
                this[nameof(InnerLeftDescription)],
                this[nameof(InnerRightDescription)],
                this[nameof(OuterLeftDescription)],
                this[nameof(OuterRightDescription)]
            };
            // Valid properties yield empty strings, which are removed so that only real messages
            // remain.
            parameters.RemoveAll(s => string.IsNullOrEmpty(s));
            return parameters.AsReadOnly();
        }
        #endregion
    }
}
