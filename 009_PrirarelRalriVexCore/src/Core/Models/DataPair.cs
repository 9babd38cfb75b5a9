/*
 * A bindable pair of left and right values with an optional id and a timestamp, from which the
 * dominant side and the relative gap between the sides are derived. Both derived values are
 * computed on each read, so the Left and Right setters raise change notices for them. The Ignore
 * and IgnoreDataMember attributes keep properties out of CSV mapping and data-contract
 * serialization.
 */
using System;
using System.Runtime.Serialization;
using CsvHelper.Configuration.Attributes;
using Prism.Mvvm;
using Prirarel.RalriVex.Core.Models.Enums;

namespace Prirarel.RalriVex.Core.Models
{
    public class DataPair : BindableBase, IDataPair
    {
        public DataPair() : this(0, 0) { }

        public DataPair(double left, double right, string id = null, DateTimeOffset? date = default(DateTimeOffset?))
        {
            this.left = left;
            this.right = right;
            this.id = id;
            // A null date falls back to the current local time at construction, so a copy made
            // from another pair keeps that pair's date.
            this.date = date ?? DateTimeOffset.Now;
        }

        public DataPair(IDataPair dataPair) : this(dataPair.Left, dataPair.Right, dataPair.ID, dataPair.Date)
        { }

        private string id;
        [Ignore]
        public string ID
        {
            get => id;
            set => SetProperty(ref id, value);
        }

        private DateTimeOffset date;
        [Ignore]
        public DateTimeOffset Date
        {
            get => date;
            set => SetProperty(ref date, value);
        }

        private double left;
        [Ignore]
        public virtual double Left
        {
            get => left;
            set
            {
                SetProperty(ref left, value);
                // Dominant and Ratio have no backing fields, so bindings on them refresh only
                // through these explicit notices.
                RaisePropertyChanged(nameof(Dominant));
                RaisePropertyChanged(nameof(Ratio));
            }
        }

        private double right;
        [Ignore]
        public virtual double Right
        {
            get => right;
            set
            {
                SetProperty(ref right, value);
                RaisePropertyChanged(nameof(Dominant));
                RaisePropertyChanged(nameof(Ratio));
            }
        }

        [IgnoreDataMember]
        [Ignore]
        public double Ratio
        {
            get
            {
                // The ratio is the gap divided by the larger side. Left 100 and Right 80 give
                // Dominant Left and (100 - 80) / 100 = 0.2. When the sides are equal (Both), the
                // result stays 0.
                var ratio = 0.0;
                switch (Dominant)
                {
                    case Side.Left:
                        ratio = (Left - Right) / Left;
                        break;
                    case Side.Right:
                        ratio = (Right - Left) / Right;
                        break;
                }

                return ratio;
            }
        }

        [IgnoreDataMember]
        [Ignore]
        public Side Dominant => Math.Abs(Left - Right) < float.Epsilon ? Side.Both : (Left > Right ? Side.Left : Side.Right);
    }
}
