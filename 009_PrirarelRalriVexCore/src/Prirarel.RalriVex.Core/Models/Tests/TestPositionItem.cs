/*
 * Holds a test position's id, name, description and owning test-type id as a bindable model. Each
 * setter goes through Prism's SetProperty, which raises PropertyChanged only when the new value
 * differs from the old one.
 */
using Prism.Mvvm;
using System;

namespace Prirarel.RalriVex.Core.Models
{
    public class TestPositionItem : BindableBase
    {
        #region Fields
        private Guid id;
        private string name;
        private string description;
        private Guid testTypeId;
        #endregion

        #region Constructors
        /// <summary>
        /// Gives every default instance a fresh random Id, while TestTypeId stays Guid.Empty and
        /// Name and Description stay null.
        /// </summary>
        public TestPositionItem() : this(null, Guid.NewGuid(), Guid.Empty)
        {
            
        }

        public TestPositionItem(string name, Guid id, Guid testTypeId, string description = null)
        {
            this.id = id;
            this.testTypeId = testTypeId;
            this.name = name;
            this.description = description;
        }
        /// <summary>
        /// Copies the source's fields directly rather than through the setters, so no change
        /// notifications fire. A null source yields empty Guids and null strings instead of
        /// throwing.
        /// </summary>
        public TestPositionItem(TestPositionItem testPosition) : this(testPosition?.name, testPosition?.id ?? Guid.Empty, testPosition?.testTypeId ?? Guid.Empty, testPosition?.description)
        {
        }
        #endregion

        #region Properties
        public Guid Id
        {
            get { return id; }
            set { SetProperty(ref id, value); }
        }


        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        public string Description
        {
            get { return description; }
            set { SetProperty(ref description, value); }
        }

        public Guid TestTypeId
        {
            get { return testTypeId; }
            set { SetProperty(ref testTypeId, value); }
        }

        #endregion

        #region Public Methods
        public override string ToString()
        {
            // Returns null for a default-constructed item, because Name is not set.
            return Name;
        }
        #endregion
    }
}
