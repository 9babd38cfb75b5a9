/*
 * Defines a knee position with an ID, an optional name and a description, plus a fixed shared list
 * of them. Properties raise change notifications through Prism's BindableBase. The list holds an
 * NA item with ID 0 followed by IDs 1 to 30. Every item other than NA has no name and relies on
 * the Name fallback to show its number.
 */
using System.Collections.Generic;
using Prism.Mvvm;

namespace Prirarel.RalriVex.Core.Models
{
    public class KneePositionItem : BindableBase
    {
        private string description;
        private string name;
        private int kneePositionID;

        public KneePositionItem()
        {
        }

        public string Description
        {
            get => description;
            set => SetProperty(ref description, value);
        }

        public string Name
        {
            // When no name was set, the ID is returned instead. An item with KneePositionID 7 and
            // no Name returns "7", while NA returns "N/A".
            get => name ?? kneePositionID.ToString();
            set => SetProperty(ref name, value);
        }

        public int KneePositionID
        {
            get => kneePositionID;
            set => SetProperty(ref kneePositionID, value);
        }

        /// <summary>
        /// This field must stay declared above KneePositions, because static initializers run in
        /// text order. Moving it below would put null into the list's first slot.
        /// </summary>
        public static readonly KneePositionItem NA = new KneePositionItem() { KneePositionID = 0, Name = "N/A" };

        /// <summary>
        /// Holds 31 items and is exposed read-only. Each item is a shared mutable instance, though,
        /// so setting its properties changes it for every reader.
        /// </summary>
        public static readonly IReadOnlyCollection<KneePositionItem> KneePositions = new[]
        {
            NA,
            new KneePositionItem() { KneePositionID =1  },
            new KneePositionItem() { KneePositionID =2  },
            new KneePositionItem() { KneePositionID =3  },
            new KneePositionItem() { KneePositionID =4  },
            new KneePositionItem() { KneePositionID =5  },
            new KneePositionItem() { KneePositionID =6  },
            new KneePositionItem() { KneePositionID =7  },
            new KneePositionItem() { KneePositionID =8  },
            new KneePositionItem() { KneePositionID =9  },
            new KneePositionItem() { KneePositionID =10 },
            new KneePositionItem() { KneePositionID =11 },
            new KneePositionItem() { KneePositionID =12 },
            new KneePositionItem() { KneePositionID =13 },
            new KneePositionItem() { KneePositionID =14 },
            new KneePositionItem() { KneePositionID =15 },
            new KneePositionItem() { KneePositionID =16 },
            new KneePositionItem() { KneePositionID =17 },
            new KneePositionItem() { KneePositionID =18 },
            new KneePositionItem() { KneePositionID =19 },
            new KneePositionItem() { KneePositionID =20 },
            new KneePositionItem() { KneePositionID =21 },
            new KneePositionItem() { KneePositionID =22 },
            new KneePositionItem() { KneePositionID =23 },
            new KneePositionItem() { KneePositionID =24 },
            new KneePositionItem() { KneePositionID =25 },
            new KneePositionItem() { KneePositionID =26 },
            new KneePositionItem() { KneePositionID =27 },
            new KneePositionItem() { KneePositionID =28 },
            new KneePositionItem() { KneePositionID =29 },
            new KneePositionItem() { KneePositionID =30 },
        };

    }
}
