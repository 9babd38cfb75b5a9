/*
 * Wraps an athlete group item with a selection flag, so a copied group carries its Id, Name and
 * IsSelected together.
 */
using System;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.ViewModels
{
    internal class AthleteGroupItemViewModel : AthleteGroupItem
    {
        private bool isSelected;

        public AthleteGroupItemViewModel()
        {
        }

        public AthleteGroupItemViewModel(Guid id, string name)
            : base(id, name, null)
        {
        }

        /// <summary>
        /// Only Id and Name are copied; the third base argument is always null.
        /// </summary>
        public AthleteGroupItemViewModel(AthleteGroupItem group)
            : this(group.Id, group.Name)
        {
        }

        public AthleteGroupItemViewModel(AthleteGroupItemViewModel group)
            : this((AthleteGroupItem)group)
        => IsSelected = group.isSelected;

        public bool IsSelected { get => isSelected; set => SetProperty(ref isSelected, value); }
    }
}
