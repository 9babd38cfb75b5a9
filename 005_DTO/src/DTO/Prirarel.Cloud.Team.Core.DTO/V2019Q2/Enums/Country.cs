/*
 * Countries and territories, numbered 1 to 271 without gaps, plus Unknown at 9999. Members whose
 * names run several words together carry a Description with spaced display text. Single-word
 * members carry no attribute, so their member name is the only text the type supplies. Some former
 * states sit beside their successors, and some territories appear both as a group and as a
 * separate member. Code that receives a country therefore cannot assume one value per place. A
 * number, once given, fixes what any stored or transmitted integer maps to, so renumbering a
 * member changes the meaning of existing data.
 */
using System.ComponentModel;

namespace Prirarel.Cloud.Team.Core.DTO.V2019Q2
{
    /// <summary>
    /// No member is zero. default(Country), and any unset field of this type, holds 0, which
    /// Enum.IsDefined rejects and ToString renders as "0".
    /// </summary>
    public enum Country
    {
        /// <summary>
        /// Values are not in alphabetical order of name: Andorra is 1, UnitedArabEmirates is 2 and
        /// Afghanistan is 3. Look a member up by name or value, never by assumed alphabetical
        /// position.
        /// </summary>
        Andorra = 1,
        /// <summary>
        /// Reading the Description by reflection gives "United Arab Emirates". For a member without
        /// the attribute, such as Andorra, the lookup finds no attribute at all.
        /// </summary>
        [Description("United Arab Emirates")]
        UnitedArabEmirates = 2,
        Afghanistan = 3,
        [Description("Antigua and Barbuda")]
        AntiguaandBarbuda = 4,
        Anguilla = 5,
        Albania = 6,
        Armenia = 7,
        /// <summary>
        /// Coexists with Curacao 266, SintMaarten 267, SintEustatius 268, Saba 269 and Bonaire 271,
        /// so data may use either the grouped or the separate form.
        /// </summary>
        [Description("Netherlands Antilles")]
        NetherlandsAntilles = 8,
        Angola = 9,
        Antarctica = 10,
        Argentina = 11,
        [Description("American Samoa")]
        AmericanSamoa = 12,
        Austria = 13,
        Australia = 14,
        Aruba = 15,
        [Description("Aland Islands")]
        AlandIslands = 16,
        Azerbaijan = 17,
        [Description("Bosnia and Herzegovina")]
        BosniaandHerzegovina = 18,
        Barbados = 19,
        Bangladesh = 20,
        Belgium = 21,
        [Description("Burkina Faso")]
        BurkinaFaso = 22,
        Bulgaria = 23,
        Bahrain = 24,
        Burundi = 25,
        Benin = 26,
        [Description("Saint Barthelemy")]
        SaintBarthelemy = 27,
        Bermuda = 28,
        Brunei = 29,
        Bolivia = 30,
        [Description("British Antarctic Territory")]
        BritishAntarcticTerritory = 31,
        Brazil = 32,
        Bahamas = 33,
        Bhutan = 34,
        [Description("Bouvet Island")]
        BouvetIsland = 35,
        Botswana = 36,
        Belarus = 37,
        Belize = 38,
        Canada = 39,
        [Description("Cocos Keeling Islands")]
        CocosKeelingIslands = 40,
        [Description("Congo Kinshasa")]
        CongoKinshasa = 41,
        [Description("Central African Republic")]
        CentralAfricanRepublic = 42,
        [Description("Congo Brazzaville")]
        CongoBrazzaville = 43,
        Switzerland = 44,
        [Description("Coted Ivoire")]
        CotedIvoire = 45,
        [Description("Cook Islands")]
        CookIslands = 46,
        Chile = 47,
        Cameroon = 48,
        China = 49,
        Colombia = 50,
        [Description("Costa Rica")]
        CostaRica = 51,
        /// <summary>
        /// A distinct value from Serbia 202 and Montenegro 146. Matching one of these does not
        /// match the others.
        /// </summary>
        [Description("Serbia and Montenegro")]
        SerbiaandMontenegro = 52,
        [Description("Canton and Enderbury Islands")]
        CantonandEnderburyIslands = 53,
        Cuba = 54,
        [Description("Cape Verde")]
        CapeVerde = 55,
        [Description("Christmas Island")]
        ChristmasIsland = 56,
        Cyprus = 57,
        [Description("Czech Republic")]
        CzechRepublic = 58,
        /// <summary>
        /// EastGermany 59 and Germany 60 are both kept. Other former states, such as
        /// UnionofSovietSocialistRepublics 221, NorthVietnam 249 and
        /// PeoplesDemocraticRepublicofYemen 258, likewise stay beside their successors.
        /// </summary>
        [Description("East Germany")]
        EastGermany = 59,
        Germany = 60,
        Djibouti = 61,
        Denmark = 62,
        Dominica = 63,
        [Description("Dominican Republic")]
        DominicanRepublic = 64,
        Algeria = 65,
        Ecuador = 66,
        Estonia = 67,
        Egypt = 68,
        [Description("Western Sahara")]
        WesternSahara = 69,
        Eritrea = 70,
        Spain = 71,
        Ethiopia = 72,
        Finland = 73,
        Fiji = 74,
        [Description("Falkland Islands")]
        FalklandIslands = 75,
        Micronesia = 76,
        [Description("Faroe Islands")]
        FaroeIslands = 77,
        /// <summary>
        /// Separate from FrenchSouthernTerritories 227. The two values never compare equal even
        /// though they share most of their text.
        /// </summary>
        [Description("French Southern and Antarctic Territories")]
        FrenchSouthernandAntarcticTerritories = 78,
        France = 79,
        /// <summary>
        /// MetropolitanFrance 80 and France 79 are separate values, so filtering on France alone
        /// leaves out records stored as 80.
        /// </summary>
        [Description("Metropolitan France")]
        MetropolitanFrance = 80,
        Gabon = 81,
        [Description("United Kingdom")]
        UnitedKingdom = 82,
        Grenada = 83,
        Georgia = 84,
        [Description("French Guiana")]
        FrenchGuiana = 85,
        Guernsey = 86,
        Ghana = 87,
        Gibraltar = 88,
        Greenland = 89,
        Gambia = 90,
        Guinea = 91,
        Guadeloupe = 92,
        [Description("Equatorial Guinea")]
        EquatorialGuinea = 93,
        Greece = 94,
        [Description("South Georgia and the South Sandwich Islands")]
        SouthGeorgiaandtheSouthSandwichIslands = 95,
        Guatemala = 96,
        Guam = 97,
        [Description("Guinea Bissau")]
        GuineaBissau = 98,
        Guyana = 99,
        [Description("HongKong SAR China")]
        HongKongSARChina = 100,
        [Description("Heard Island and McDonald Islands")]
        HeardIslandandMcDonaldIslands = 101,
        Honduras = 102,
        Croatia = 103,
        Haiti = 104,
        Hungary = 105,
        Indonesia = 106,
        Ireland = 107,
        Israel = 108,
        [Description("Isle of Man")]
        IsleofMan = 109,
        India = 110,
        [Description("British Indian Ocean Territory")]
        BritishIndianOceanTerritory = 111,
        Iraq = 112,
        Iran = 113,
        Iceland = 114,
        Italy = 115,
        Jersey = 116,
        Jamaica = 117,
        Jordan = 118,
        Japan = 119,
        [Description("Johnston Island")]
        JohnstonIsland = 120,
        Kenya = 121,
        Kyrgyzstan = 122,
        Cambodia = 123,
        Kiribati = 124,
        Comoros = 125,
        [Description("Saint Kitts and Nevis")]
        SaintKittsandNevis = 126,
        [Description("North Korea")]
        NorthKorea = 127,
        [Description("South Korea")]
        SouthKorea = 128,
        Kuwait = 129,
        [Description("Cayman Islands")]
        CaymanIslands = 130,
        Kazakhstan = 131,
        Laos = 132,
        Lebanon = 133,
        [Description("Saint Lucia")]
        SaintLucia = 134,
        Liechtenstein = 135,
        [Description("Sri Lanka")]
        SriLanka = 136,
        Liberia = 137,
        Lesotho = 138,
        Lithuania = 139,
        Luxembourg = 140,
        Latvia = 141,
        Libya = 142,
        Morocco = 143,
        Monaco = 144,
        Moldova = 145,
        Montenegro = 146,
        [Description("Saint Martin")]
        SaintMartin = 147,
        Madagascar = 148,
        [Description("Marshall Islands")]
        MarshallIslands = 149,
        [Description("Midway Islands")]
        MidwayIslands = 150,
        Macedonia = 151,
        Mali = 152,
        Myanmar = 153,
        Mongolia = 154,
        [Description("Macau SAR China")]
        MacauSARChina = 155,
        [Description("Northern Mariana Islands")]
        NorthernMarianaIslands = 156,
        Martinique = 157,
        Mauritania = 158,
        Montserrat = 159,
        Malta = 160,
        Mauritius = 161,
        Maldives = 162,
        Malawi = 163,
        Mexico = 164,
        Malaysia = 165,
        Mozambique = 166,
        Namibia = 167,
        [Description("New Caledonia")]
        NewCaledonia = 168,
        Niger = 169,
        [Description("Norfolk Island")]
        NorfolkIsland = 170,
        Nigeria = 171,
        Nicaragua = 172,
        Netherlands = 173,
        Norway = 174,
        Nepal = 175,
        [Description("Dronning Maud Land")]
        DronningMaudLand = 176,
        Nauru = 177,
        [Description("Neutral Zone")]
        NeutralZone = 178,
        Niue = 179,
        [Description("New Zealand")]
        NewZealand = 180,
        Oman = 181,
        Panama = 182,
        [Description("Pacific Islands Trust Territory")]
        PacificIslandsTrustTerritory = 183,
        Peru = 184,
        [Description("French Polynesia")]
        FrenchPolynesia = 185,
        [Description("Papua New Guinea")]
        PapuaNewGuinea = 186,
        Philippines = 187,
        Pakistan = 188,
        Poland = 189,
        [Description("Saint Pierreand Miquelon")]
        SaintPierreandMiquelon = 190,
        [Description("Pitcairn Islands")]
        PitcairnIslands = 191,
        [Description("Puerto Rico")]
        PuertoRico = 192,
        [Description("Palestinian Territories")]
        PalestinianTerritories = 193,
        Portugal = 194,
        [Description("US Miscellaneous Pacific Islands")]
        USMiscellaneousPacificIslands = 195,
        Palau = 196,
        Paraguay = 197,
        [Description("Panama Canal Zone")]
        PanamaCanalZone = 198,
        Qatar = 199,
        Reunion = 200,
        Romania = 201,
        Serbia = 202,
        Russia = 203,
        Rwanda = 204,
        [Description("Saudi Arabia")]
        SaudiArabia = 205,
        [Description("Solomon Islands")]
        SolomonIslands = 206,
        Seychelles = 207,
        Sudan = 208,
        Sweden = 209,
        Singapore = 210,
        [Description("Saint Helena")]
        SaintHelena = 211,
        Slovenia = 212,
        /// <summary>
        /// Overlaps with JanMayen 264, which has its own number. A check for Jan Mayen data needs
        /// both values.
        /// </summary>
        [Description("Svalbard and Jan Mayen")]
        SvalbardandJanMayen = 213,
        Slovakia = 214,
        [Description("Sierra Leone")]
        SierraLeone = 215,
        [Description("San Marino")]
        SanMarino = 216,
        Senegal = 217,
        Somalia = 218,
        Suriname = 219,
        [Description("Sao Tome and Principe")]
        SaoTomeandPrincipe = 220,
        [Description("Union of Soviet Socialist Republics")]
        UnionofSovietSocialistRepublics = 221,
        [Description("El Salvador")]
        ElSalvador = 222,
        Syria = 223,
        Swaziland = 224,
        [Description("Turksand Caicos Islands")]
        TurksandCaicosIslands = 225,
        Chad = 226,
        [Description("French Southern Territories")]
        FrenchSouthernTerritories = 227,
        Togo = 228,
        Thailand = 229,
        Tajikistan = 230,
        Tokelau = 231,
        [Description("Timor Leste")]
        TimorLeste = 232,
        Turkmenistan = 233,
        Tunisia = 234,
        Tonga = 235,
        Turkey = 236,
        [Description("Trinidad and Tobago")]
        TrinidadandTobago = 237,
        Tuvalu = 238,
        Taiwan = 239,
        Tanzania = 240,
        Ukraine = 241,
        Uganda = 242,
        [Description("US Minor Outlying Islands")]
        USMinorOutlyingIslands = 243,
        [Description("United States")]
        UnitedStates = 244,
        Uruguay = 245,
        Uzbekistan = 246,
        [Description("Vatican City")]
        VaticanCity = 247,
        [Description("Saint Vincent and the Grenadines")]
        SaintVincentandtheGrenadines = 248,
        [Description("North Vietnam")]
        NorthVietnam = 249,
        Venezuela = 250,
        [Description("British Virgin Islands")]
        BritishVirginIslands = 251,
        [Description("US Virgin Islands")]
        USVirginIslands = 252,
        Vietnam = 253,
        Vanuatu = 254,
        [Description("Wallis and Futuna")]
        WallisandFutuna = 255,
        [Description("Wake Island")]
        WakeIsland = 256,
        Samoa = 257,
        [Description("Peoples Democratic Republic of Yemen")]
        PeoplesDemocraticRepublicofYemen = 258,
        Yemen = 259,
        Mayotte = 260,
        [Description("South Africa")]
        SouthAfrica = 261,
        Zambia = 262,
        Zimbabwe = 263,
        /// <summary>
        /// Has no Description, so unlike other multi-word members its only text is the run-together
        /// name. From here to Bonaire 271, members follow Zimbabwe 263 at the end of the list
        /// rather than sitting among the rest.
        /// </summary>
        JanMayen = 264,
        Kosovo = 265,
        Curacao = 266,
        [Description("Sint Maarten")]
        SintMaarten = 267,
        [Description("Sint Eustatius")]
        SintEustatius = 268,
        Saba = 269,
        [Description("South Sudan")]
        SouthSudan = 270,
        Bonaire = 271,
        /// <summary>
        /// Far outside 1 to 271. Casting any integer from 272 to 9998 yields an unnamed value.
        /// Sport uses 999 for its Unknown, so the two Unknowns differ numerically and must not be
        /// compared across enums.
        /// </summary>
        Unknown = 9999
    }
}
