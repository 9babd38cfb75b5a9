/*
 * Extends a test type with an observable list of its test positions. The list starts empty, holds
 * a single given position, or is a copy of another item's positions.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace Prirarel.RalriVex.Core.Models
{
    public class TestTypeWithPositionItem : TestTypeItem
    {
        #region private members

        private ObservableCollection<TestPositionItem> testPositions;
        #endregion private members

        #region public

        public TestTypeWithPositionItem()
        {
            testPositions = new ObservableCollection<TestPositionItem>();
        }
        /// <summary>
        /// Copies only the base test type fields, so the position list starts empty even when the
        /// argument is a TestTypeWithPositionItem whose static type is TestTypeItem.
        /// </summary>
        public TestTypeWithPositionItem(TestTypeItem testTypeItem) : base(testTypeItem)
        {
            testPositions = new ObservableCollection<TestPositionItem>();
        }

        public TestTypeWithPositionItem(TestTypeItem testTypeItem, TestPositionItem testPositionItem) : base(testTypeItem)
        {
            testPositions = new ObservableCollection<TestPositionItem>() { testPositionItem };
        }

        public TestTypeWithPositionItem(TestTypeWithPositionItem testTypeItem) : base(testTypeItem)
        {
            // A new TestPositionItem is built from each source position; a null source list gives
            // an empty list instead of null.
            this.testPositions = testTypeItem.TestPositions == null ? new ObservableCollection<TestPositionItem>() : new ObservableCollection<TestPositionItem>(testTypeItem.TestPositions.Select(p => new TestPositionItem(p)));
        }

        public ObservableCollection<TestPositionItem> TestPositions
        {
            get { return testPositions; }
            set { SetProperty(ref testPositions, value); }
        }
        #endregion public
    }
}
