/*
 * Provides two weight types that convert into each other, plus mutable holders for person data.
 * Kilograms and Pounds each keep one readonly decimal, exposed as Weight. They convert by
 * multiplying with a fixed factor and return zero for any value that is not positive. Name and
 * Person are plain property bags, with Person holding a Name.
 */
using System;

namespace Prirarel.Cloud.Core.Models
{
    public class Kilograms
    {
        private readonly decimal value;

        public Kilograms(decimal value)
        {
            this.value = value;
        }

        /// <summary>
        /// Convert.ToDecimal throws OverflowException for NaN, infinity or a double outside
        /// decimal's range.
        /// </summary>
        public Kilograms(double value)
        {
            this.value = Convert.ToDecimal(value);
        }

        public decimal Weight => value;

        public Pounds ToPounds()
        {
            // Zero and negative weights both map to zero pounds rather than being converted.
            if (value > decimal.Zero)
            {
                // Example: 10 kg gives 22.0462 lbs, and converting that back gives 9.9999799504
                // kg, so round trips are not exact.
                return new Pounds(value * 2.20462M);
            }

            return new Pounds(decimal.Zero);
        }

        public override string ToString()
        {
            return $"{value} kg";
        }
    }

    public class Name
    {
        public Name()
        {
        }

        /// <summary>
        /// AdditionalNames becomes empty here, while the parameterless constructor leaves all three
        /// names null.
        /// </summary>
        public Name(string givenName, string familyName)
        {
            GivenName = givenName;
            FamilyName = familyName;
            AdditionalNames = string.Empty;
        }

        public Name(string givenName, string familyName, string additionalNames)
        {
            GivenName = givenName;
            FamilyName = familyName;
            AdditionalNames = additionalNames;
        }

        public string GivenName { get; set; }

        public string FamilyName { get; set; }

        public string AdditionalNames { get; set; }
    }

    public class Person
    {
        public Guid Id { get; set; }

        public Name Name { get; set; }

        public DateTime BirthDate { get; set; }

        public Sex Sex { get; set; }
    }

    public class Pounds
    {
        private readonly decimal value;

        public Pounds(decimal value)
        {
            this.value = value;
        }

        public Pounds(double value)
        {
            this.value = Convert.ToDecimal(value);
        }

        public decimal Weight => value;

        public Kilograms ToKilograms()
        {
            if (value > decimal.Zero)
            {
                return new Kilograms(value * 0.453592M);
            }

            return new Kilograms(decimal.Zero);
        }

        public override string ToString()
        {
            return $"{value} lbs";
        }
    }
}
