namespace Prirarel.RalriVex.Core.Models
{
    using System;
    using System.Runtime.Serialization;

    using CsvHelper.Configuration.Attributes;

    using Prism.Mvvm;

    /// <summary>
    /// Defines the <see cref="Force" />.
    /// </summary>
    public class Force : BindableBase
    {
        /// <summary>
        /// Defines the constant value of newton per meter squared to psi.
        /// </summary>
        private const double NewtonMm2ToPsiConstant = 145.037738;

        /// <summary>
        /// Gets an instance of <see cref="Force"/> initialized with a value of zero.
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        public static Force Zero { get; } = new Force();

        /// <summary>
        /// Defines the id value.
        /// </summary>
        private string id;

        /// <summary>
        /// Defines the newton value.
        /// </summary>
        private double newtonValue;

        /// <summary>
        /// Defines the torque value.
        /// </summary>
        private double torque;

        /// <summary>
        /// Defines the isMetric value.
        /// </summary>
        private bool isMetric;

        /// <summary>
        /// Defines the date value.
        /// </summary>
        private DateTimeOffset date;

        /// <summary>
        /// Defines the isEnabled value.
        /// </summary>
        private bool isEnabled;

        /// <summary>
        /// Defines the ticks value.
        /// </summary>
        private long ticks;

        private double rfd;

        /// <summary>
        /// Initializes a new instance of the <see cref="Force"/> class.
        /// </summary>
        public Force()
            : this(0, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Force"/> class.
        /// </summary>
        /// <param name="value">The force in newton.</param>
        /// <param name="id">The force's id.</param>
        /// <param name="isMetric">The metric option indicating that the force is presented in newton when set to true.</param>
        /// <param name="isEnabled">Indicates if the force is enabled.</param>
        /// <param name="date">The time the instance was created.</param>
        public Force(double value, string id = null, bool isMetric = true, bool isEnabled = true, DateTimeOffset? date = null)
        {
            this.id = id;
            this.isMetric = isMetric;
            // isMetric must be assigned before Value, because the Value setter reads it to decide
            // whether the input is psi. With isMetric false, a value of 145.037738 is stored as 1
            // N.
            this.Value = value;
            this.isEnabled = isEnabled;
            // A null date takes the current UTC time.
            this.date = date ?? DateTimeOffset.UtcNow;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Force"/> class.
        /// </summary>
        /// <param name="force">The <see cref="Force"/> to clone.</param>
        public Force(Force force)
            : this(force.Value, force.id, force.isMetric, force.isEnabled, force.date)
        {
        }

        /// <summary>
        /// Defines the id.
        /// </summary>
        [Ignore]
        public string ID
        {
            // Without an id, the date's ToString text is used, which follows the current culture;
            // forces created with the same date share an ID. Setting null restores this fallback.
            get => this.id ?? this.date.ToString();
            set => this.SetProperty(ref this.id, value);
        }

        /// <summary>
        /// Gets the IsMetric <see cref="bool"/>.
        /// </summary>
        [Ignore]
        public bool IsMetric
        {
            get => this.isMetric;
            // Switching the unit keeps the stored newton value; only the unit in which Value is
            // read and written changes.
            set => this.SetProperty(ref this.isMetric, value);
        }

        /// <summary>
        /// Gets the Value <see cref="double"/>.
        /// </summary>
        [Ignore]
        public double Value
        {
            // Reads in psi when not metric: a stored 2 N reads as 290.075476.
            get => this.isMetric ? this.newtonValue : this.PsiValue;
            set
            {
                if (this.isMetric)
                {
                    this.SetProperty(ref this.newtonValue, value);
                }
                else
                {
                    // Non-metric input is psi and is divided back into newton before storage, so
                    // newtonValue is the only stored magnitude in every mode.
                    this.SetProperty(ref this.newtonValue, value / NewtonMm2ToPsiConstant);
                }
            }
        }

        /// <summary>
        /// Gets the Value in newton <see cref="double"/>.
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        public double NewtonValue => this.newtonValue;

        /// <summary>
        /// Gets the Value in psi <see cref="double"/>.
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        public double PsiValue => NewtonMm2ToPsiConstant * this.newtonValue;

        /// <summary>
        /// Gets the IsEnabled <see cref="bool"/>.
        /// </summary>
        [Ignore]
        public bool IsEnabled
        {
            get => this.isEnabled;
            set => this.SetProperty(ref this.isEnabled, value);
        }

        /// <summary>
        /// Gets the Date <see cref="DateTimeOffset"/>.
        /// </summary>
        [Ignore]
        public DateTimeOffset Date
        {
            get => this.date;
            set => this.SetProperty(ref this.date, value);
        }

        /// <summary>
        /// Gets the Torque in nm.
        /// </summary>
        [Ignore]
        public double Torque
        {
            get => this.torque;
            set => this.SetProperty(ref this.torque, value);
        }

        /// <summary>
        /// Gets the Ticks <see cref="long"/>.
        /// </summary>
        [Ignore]
        public long Ticks
        {
            get => this.ticks;
            set => this.SetProperty(ref this.ticks, value);
        }

        /// <summary>
        /// Gets the Rate of force development.
        /// </summary>
        [Ignore]
        public double RFD
        {
            get => this.rfd;
            set => this.SetProperty(ref this.rfd, value);
        }

        /// <summary>
        /// The negation operator.
        /// </summary>
        /// <param name="force">The force to negate.</param>
        /// <returns>The negated force.</returns>
        public static Force operator -(Force force)
        {
            // The clone keeps id, unit, enabled state and date. Torque, Ticks and RFD are not
            // passed by the clone constructor, so they are 0 on the result.
            var other = new Force(force);
            // Negating through Value in the clone's own unit negates the stored newton value in
            // both modes.
            other.Value = -other.Value;
            return other;
        }

        /// <summary>
        /// The equals operator.
        /// </summary>
        /// <param name="force1">The left hand side operand.</param>
        /// <param name="force2">The right hand side operand.</param>
        /// <returns><see langword="true"/> if the forces are equal; otherwise, <see langword="false"/>.</returns>
        public static bool operator ==(Force force1, Force force2)
        {
            if (force1 is null && force2 is null)
            {
                return true;
            }

            if (force1 is null || force2 is null)
            {
                return false;
            }

            // Compares only the newton values; unit, id, date and enabled state are ignored. The
            // tolerance is the smallest positive float, about 1.4e-45 as a double, so this is
            // practically exact equality. Equals and GetHashCode stay reference-based, so == and
            // Equals can disagree and hash collections use identity.
            return Math.Abs(force1.newtonValue - force2.newtonValue) <= 1.401298E-45f;
        }

        /// <summary>
        /// The not equals operator.
        /// </summary>
        /// <param name="force1">The left hand side operand.</param>
        /// <param name="force2">The right hand side operand.</param>
        /// <returns><see langword="true"/> if the forces are not equal; otherwise, <see langword="false"/>.</returns>
        public static bool operator !=(Force force1, Force force2)
        {
            if (force1 is null && force2 is null)
            {
                return false;
            }

            if (force1 is null || force2 is null)
            {
                return true;
            }

            // Kept as the exact negation of ==, including both null cases.
            return Math.Abs(force1.newtonValue - force2.newtonValue) > 1.401298E-45f;
        }

        /// <summary>
        /// The lesser than operator.
        /// </summary>
        /// <param name="force1">The left hand side operand.</param>
        /// <param name="force2">The right hand side operand.</param>
        /// <returns><see langword="true"/> if the left hand side is lesser; otherwise, <see langword="false"/>.</returns>
        public static bool operator <(Force force1, Force force2) => force1.newtonValue < force2.newtonValue;

        /// <summary>
        /// The greater than operator.
        /// </summary>
        /// <param name="force1">The left hand side operand.</param>
        /// <param name="force2">The right hand side operand.</param>
        /// <returns><see langword="true"/> if the left hand side is greater; otherwise, <see langword="false"/>.</returns>
        public static bool operator >(Force force1, Force force2) => force1.newtonValue > force2.newtonValue;

        /// <summary>
        /// The lesser than or equal to operator.
        /// </summary>
        /// <param name="force1">The left hand side operand.</param>
        /// <param name="force2">The right hand side operand.</param>
        /// <returns><see langword="true"/> if the left hand side is lesser or equal to; otherwise, <see langword="false"/>.</returns>
        public static bool operator <=(Force force1, Force force2) => force1.newtonValue <= force2.newtonValue;

        /// <summary>
        /// The greater or equal to operator.
        /// </summary>
        /// <param name="force1">The left hand side operand.</param>
        /// <param name="force2">The right hand side operand.</param>
        /// <returns><see langword="true"/> if the left hand side is greater or equal; otherwise, <see langword="false"/>.</returns>
        public static bool operator >=(Force force1, Force force2) => force1.newtonValue >= force2.newtonValue;

        /// <summary>
        /// The addition operator.
        /// </summary>
        /// <param name="force1">The left hand side operand to add.</param>
        /// <param name="force2">The right hand side operand to add.</param>
        /// <returns>The sum as a force.</returns>
        public static Force operator +(Force force1, Force force2) => new Force(force1.isMetric ? force1.NewtonValue + force2.NewtonValue : force1.PsiValue + force2.PsiValue, null, force1.isMetric, true);

        /// <summary>
        /// The subtract operator.
        /// </summary>
        /// <param name="force1">The left hand side operand.</param>
        /// <param name="force2">The right hand side operand.</param>
        /// <returns>The result of the operation as a <see cref="Force"/>.</returns>
        public static Force operator -(Force force1, Force force2) => new Force(force1.isMetric ? force1.NewtonValue - force2.NewtonValue : force1.PsiValue - force2.PsiValue, null, force1.isMetric, true);

        /// <summary>
        /// The ToString method.
        /// </summary>
        /// <returns>The <see cref="string"/>.</returns>
        public override string ToString()
        {
            // Prints the newton value even when the force is not metric, and uses the id field
            // rather than ID, so no date appears when id is null. Number formatting follows the
            // current culture.
            return string.Format(
                "{0}{1}",
                string.IsNullOrEmpty(this.id) ? string.Empty : this.id + " ",
                this.newtonValue);
        }

        /// <summary>
        /// Provides a more specific overload.
        /// </summary>
        /// <param name="obj">The other object to compare to.</param>
        /// <returns>Returns the result of the operation.</returns>
        public override bool Equals(object obj) => base.Equals(obj);

        /// <summary>
        /// Provides a more specific overload.
        /// </summary>
        /// <returns>Returns the result of the operation.</returns>
        public override int GetHashCode() => base.GetHashCode();
    }
}
