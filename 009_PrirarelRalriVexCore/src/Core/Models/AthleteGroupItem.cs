/*
 * A bindable athlete group that holds an id, a name and an observable list of athlete details.
 * Every constructor leaves Athletes non-null. Setters go through SetProperty, so bound views are
 * notified only when a value actually changes. A shared entry stands for all athletes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Prism.Mvvm;
using Prirarel.Cloud.Team.Core.DTO;

namespace Prirarel.RalriVex.Core.Models
{
    public class AthleteGroupItem : BindableBase
    {
        public AthleteGroupItem()
        {
            athletes = new ObservableCollection<AthleteDetail>();
        }

        /// <summary>
        /// A null athletes argument gives an empty collection. Otherwise the sequence is copied
        /// into a new collection, so adding to or removing from either list later does not change
        /// the other.
        /// </summary>
        public AthleteGroupItem(Guid id, string name, IEnumerable<AthleteDetail> athletes = null) : this()
        {
            Id = id;
            Name = name;
            Athletes = athletes == null ? new ObservableCollection<AthleteDetail>() : new ObservableCollection<AthleteDetail>(athletes);
        }

        /// <summary>
        /// Copies another group's id and name. The athlete list gets its own collection holding the
        /// same items.
        /// </summary>
        public AthleteGroupItem(AthleteGroupItem otherGroup) : this(otherGroup.id, otherGroup.name, otherGroup.athletes)
        {
        }

        private Guid id;
        public Guid Id
        {
            get => id;
            set => SetProperty(ref id, value);
        }

        private long oldId;
        [Obsolete]
        public long OldId
        {
            get => oldId;
            set => SetProperty(ref oldId, value);
        }

        private string name;
        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }

        private ObservableCollection<AthleteDetail> athletes;
        public ObservableCollection<AthleteDetail> Athletes
        {
            get => athletes;
            set => SetProperty(ref athletes, value);
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// One static instance with Guid.Empty as its id serves as the all-athletes choice, and
        /// every use shares this object.
        /// </summary>
        public static readonly AthleteGroupItem AllAthletes = new AthleteGroupItem{Id = Guid.Empty, Name = "All Athletes"};
    }
}
