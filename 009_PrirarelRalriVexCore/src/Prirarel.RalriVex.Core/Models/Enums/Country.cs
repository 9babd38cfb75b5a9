/*
 * Lists countries and territories as integer-backed enum members, with a DescriptionAttribute
 * giving a spaced display name where the identifier runs words together. Andorra is set to 1 and
 * Unknown to 9999, and every other member takes the previous value plus one, so declaration order
 * alone fixes each number. Because of that, inserting or removing a member renumbers every member
 * after it, which changes what a stored or transmitted integer means. The value 0, the default for
 * an uninitialised Country, matches no member.
 */
using System.ComponentModel;

namespace Prirarel.RalriVex.Core.Models.Enums
{
    public enum Country
    {
        /// <summary>
        /// Starting at 1 keeps default(Country) out of the named set; counting on from here,
        /// UnitedArabEmirates is 2 and Afghanistan is 3.
        /// </summary>
        Andorra = 1,
        /// <summary>
        /// Members without a Description attribute carry no display text of their own, so a lookup
        /// of DescriptionAttribute finds none for names such as Andorra and the caller has to fall
        /// back to the identifier.
        /// </summary>
        [Description("United Arab Emirates")]
        UnitedArabEmirates,
        /// <summary>
        /// The order is not alphabetical by name (Afghanistan follows UnitedArabEmirates), so
        /// sorting members by value does not sort them by name for display.
        /// </summary>
        Afghanistan,
        /// <summary>
        /// Several descriptions write "&amp;" where the identifier spells "and", so removing spaces
        /// from a description does not give back the member name.
        /// </summary>
        [Description("Antigua & Barbuda")]
        AntiguaandBarbuda,
        Anguilla,
        Albania,
        Armenia,
        [Description("Netherlands Antilles")]
        NetherlandsAntilles,
        Angola,
        Antarctica,
        Argentina,
        AmericanSamoa,
        Austria,
        Australia,
        Aruba,
        AlandIslands,
        Azerbaijan,
        /// <summary>
        /// Descriptions are display text only; ToString and Enum.Parse work with the identifier,
        /// not with the description.
        /// </summary>
        [Description("Bosniaand Herzegovina")]
        BosniaandHerzegovina,
        Barbados,
        Bangladesh,
        Belgium,
        [Description("Burkina Faso")]
        BurkinaFaso,
        Bulgaria,
        Bahrain,
        Burundi,
        Benin,
        [Description("Saint Barthelemy")]
        SaintBarthelemy,
        Bermuda,
        Brunei,
        Bolivia,
        [Description("British Antarctic Territory")]
        BritishAntarcticTerritory,
        Brazil,
        Bahamas,
        Bhutan,
        [Description("Bouvet Island")]
        BouvetIsland,
        Botswana,
        Belarus,
        Belize,
        /// <summary>
        /// Canada works out to 39, because it is the 39th member counting from Andorra at 1.
        /// </summary>
        Canada,
        [Description("Cocos Keeling Islands")]
        CocosKeelingIslands,
        [Description("Congo Kinshasa")]
        CongoKinshasa,
        [Description("Central African Republic")]
        CentralAfricanRepublic,
        [Description("Congo Brazzaville")]
        CongoBrazzaville,
        Switzerland,
        CotedIvoire,
        CookIslands,
        Chile,
        Cameroon,
        China,
        Colombia,
        CostaRica,
        /// <summary>
        /// SerbiaandMontenegro, Serbia and Montenegro are three separate members with different
        /// values, so a check for one never matches the others.
        /// </summary>
        [Description("Serbia and Montenegro")]
        SerbiaandMontenegro,
        [Description("Cantonand Enderbury Islands")]
        CantonandEnderburyIslands,
        Cuba,
        [Description("Cape Verde")]
        CapeVerde,
        [Description("Christmas Island")]
        ChristmasIsland,
        Cyprus,
        [Description("Czech Republic")]
        CzechRepublic,
        /// <summary>
        /// EastGermany and Germany are distinct values, as are UnionofSovietSocialistRepublics and
        /// Russia further down; code comparing values treats each pair as unrelated.
        /// </summary>
        [Description("East Germany")]
        EastGermany,
        Germany,
        Djibouti,
        Denmark,
        Dominica,
        [Description("Dominican Republic")]
        DominicanRepublic,
        Algeria,
        Ecuador,
        Estonia,
        Egypt,
        [Description("Western Sahara")]
        WesternSahara,
        Eritrea,
        Spain,
        Ethiopia,
        Finland,
        Fiji,
        [Description("Falkl & Islands")]
        FalklandIslands,
        Micronesia,
        [Description("Faroe Islands")]
        FaroeIslands,
        /// <summary>
        /// FrenchSouthernandAntarcticTerritories and the later FrenchSouthernTerritories are
        /// separate members, as are SvalbardandJanMayen and JanMayen.
        /// </summary>
        [Description("French Southern & Antarctic Territories")]
        FrenchSouthernandAntarcticTerritories,
        France,
        [Description("Metropolitan France")]
        MetropolitanFrance,
        Gabon,
        [Description("United Kingdom")]
        UnitedKingdom,
        Grenada,
        Georgia,
        [Description("French Guiana")]
        FrenchGuiana,
        Guernsey,
        Ghana,
        Gibraltar,
        Greenland,
        Gambia,
        Guinea,
        Guadeloupe,
        [Description("Equatorial Guinea")]
        EquatorialGuinea,
        Greece,
        [Description("South Georgia & the South Sandwich Islands")]
        SouthGeorgiaandtheSouthSandwichIslands,
        Guatemala,
        Guam,
        [Description("Guinea Bissau")]
        GuineaBissau,
        Guyana,
        [Description("Hong Kong SAR China")]
        HongKongSARChina,
        [Description("Heard Island & McDonald Islands")]
        HeardIslandandMcDonaldIslands,
        Honduras,
        Croatia,
        Haiti,
        Hungary,
        Indonesia,
        Ireland,
        Israel,
        [Description("Isle of Man")]
        IsleofMan,
        India,
        [Description("British Indian Ocean Territory")]
        BritishIndianOceanTerritory,
        Iraq,
        Iran,
        Iceland,
        Italy,
        Jersey,
        Jamaica,
        Jordan,
        Japan,
        [Description("Johnston Island")]
        JohnstonIsland,
        Kenya,
        Kyrgyzstan,
        Cambodia,
        Kiribati,
        Comoros,
        [Description("Saint Kitts & Nevis")]
        SaintKittsandNevis,
        [Description("North Korea")]
        NorthKorea,
        [Description("South Korea")]
        SouthKorea,
        Kuwait,
        [Description("Cayman Islands")]
        CaymanIslands,
        Kazakhstan,
        Laos,
        Lebanon,
        [Description("Saint Lucia")]
        SaintLucia,
        Liechtenstein,
        [Description("Sri Lanka")]
        SriLanka,
        Liberia,
        Lesotho,
        Lithuania,
        Luxembourg,
        Latvia,
        Libya,
        Morocco,
        Monaco,
        Moldova,
        Montenegro,
        [Description("Saint Martin")]
        SaintMartin,
        Madagascar,
        [Description("Marshall Islands")]
        MarshallIslands,
        [Description("Midway Islands")]
        MidwayIslands,
        Macedonia,
        Mali,
        Myanmar,
        Mongolia,
        [Description("Macau SAR China")]
        MacauSARChina,
        [Description("Northern Mariana Islands")]
        NorthernMarianaIslands,
        Martinique,
        Mauritania,
        Montserrat,
        Malta,
        Mauritius,
        Maldives,
        Malawi,
        Mexico,
        Malaysia,
        Mozambique,
        Namibia,
        [Description("New Caledonia")]
        NewCaledonia,
        Niger,
        [Description("Norfolk Island")]
        NorfolkIsland,
        Nigeria,
        Nicaragua,
        Netherlands,
        Norway,
        Nepal,
        [Description("Dronning Maud Land")]
        DronningMaudLand,
        Nauru,
        [Description("Neutral Zone")]
        NeutralZone,
        Niue,
        [Description("New Zealand")]
        NewZealand,
        Oman,
        Panama,
        [Description("Pacific Islands Trust Territory")]
        PacificIslandsTrustTerritory,
        Peru,
        [Description("French Polynesia")]
        FrenchPolynesia,
        [Description("Papua New Guinea")]
        PapuaNewGuinea,
        Philippines,
        Pakistan,
        Poland,
        [Description("Saint Pierre and Miquelon")]
        SaintPierreandMiquelon,
        [Description("Pitcairn Islands")]
        PitcairnIslands,
        [Description("Puerto Rico")]
        PuertoRico,
        [Description("Palestinian Territories")]
        PalestinianTerritories,
        Portugal,
        [Description("US Miscellaneous Pacific Islands")]
        USMiscellaneousPacificIslands,
        Palau,
        Paraguay,
        [Description("Panama Canal Zone")]
        PanamaCanalZone,
        Qatar,
        Reunion,
        Romania,
        Serbia,
        Russia,
        Rwanda,
        [Description("Saudi Arabia")]
        SaudiArabia,
        [Description("Solomon Islands")]
        SolomonIslands,
        Seychelles,
        Sudan,
        Sweden,
        Singapore,
        [Description("Saint Helena")]
        SaintHelena,
        Slovenia,
        [Description("Svalbard & Jan Mayen")]
        SvalbardandJanMayen,
        Slovakia,
        [Description("Sierra Leone")]
        SierraLeone,
        [Description("San Marino")]
        SanMarino,
        Senegal,
        Somalia,
        Suriname,
        [Description("Sao Tomeand Principe")]
        SaoTomeandPrincipe,
        [Description("Union of Soviet Socialist Republics")]
        UnionofSovietSocialistRepublics,
        [Description("El Salvador")]
        ElSalvador,
        Syria,
        Swaziland,
        [Description("Turks and Caicos Islands")]
        TurksandCaicosIslands,
        Chad,
        [Description("French Southern Territories")]
        FrenchSouthernTerritories,
        Togo,
        Thailand,
        Tajikistan,
        Tokelau,
        [Description("Timor Leste")]
        TimorLeste,
        Turkmenistan,
        Tunisia,
        Tonga,
        Turkey,
        [Description("Trinidad & Tobago")]
        TrinidadandTobago,
        Tuvalu,
        Taiwan,
        Tanzania,
        Ukraine,
        Uganda,
        [Description("US Minor Outlying Islands")]
        USMinorOutlyingIslands,
        /// <summary>
        /// UnitedStates takes 244 from its position in the list, so a stored record holds 244 for
        /// it.
        /// </summary>
        [Description("Unted States")]
        UnitedStates,
        Uruguay,
        Uzbekistan,
        VaticanCity,
        [Description("Saint Vincent & the Grenadines")]
        SaintVincentandtheGrenadines,
        [Description("North Vietnam")]
        NorthVietnam,
        Venezuela,
        [Description("British Virgin Islands")]
        BritishVirginIslands,
        [Description("US Virgin Islands")]
        USVirginIslands,
        Vietnam,
        Vanuatu,
        [Description("Wallis & Futuna")]
        WallisandFutuna,
        [Description("Wake Island")]
        WakeIsland,
        Samoa,
        [Description("Peoples Democratic Republic of Yemen")]
        PeoplesDemocraticRepublicofYemen,
        Yemen,
        Mayotte,
        [Description("South Africa")]
        SouthAfrica,
        Zambia,
        Zimbabwe,
        [Description("Jan Mayen")]
        JanMayen,
        /// <summary>
        /// Kosovo through Bonaire come after Zimbabwe and outside the main ordering, so they take
        /// the highest implicit values and every earlier member keeps its number.
        /// </summary>
        Kosovo,
        Curacao,
        [Description("Sint Maarten")]
        SintMaarten,
        [Description("Sint Eustatius")]
        SintEustatius,
        Saba,
        [Description("South Sudan")]
        SouthSudan,
        /// <summary>
        /// Bonaire is the last implicitly numbered member at 271; a member added directly after it
        /// would become 272 unless given a value.
        /// </summary>
        Bonaire,
        /// <summary>
        /// Unknown sits far above the implicit range, so appended members do not collide with it
        /// while the list stays below 9999; a member declared after Unknown would take 10000.
        /// </summary>
        Unknown = 9999,
    }
}
