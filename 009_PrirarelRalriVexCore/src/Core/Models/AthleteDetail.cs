using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Prirarel.RalriVex.Core.Helpers;
using Prirarel.RalriVex.Core.Models.Enums;

namespace Prirarel.RalriVex.Core.Models
{
	/// <summary>
	/// Athlete model with additional details.
	/// </summary>
	public class AthleteDetail : AthleteItem, System.ComponentModel.IDataErrorInfo
	{
		private Guid teamId;
		private DateTime birthDate;
		private Sex sex;
		private decimal height;
		private decimal weight;
		private string sportSpecificPosition;
		private Sport sport;
		private ObservableCollection<NordBordDevicePosition> nordBordDevicePositions;
		private ObservableCollection<GroinBarDevicePosition> groinBarDevicePositions;
		private Dictionary<string, string> links;

		/// <summary>
		/// Initializes a new instance of the <see cref="AthleteDetail"/> class.
		/// </summary>
		public AthleteDetail() : this(Guid.NewGuid(), null, null, null, Guid.Empty, DateTime.MinValue, Sex.Unknown, 0m, 0m, null, Sport.Unknown, null)
		{
			// do nothing
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AthleteDetail"/> class.
		/// </summary>
		/// <param name="id">A <see cref="Guid"/>.</param>
		/// <param name="givenName">The given name.</param>
		/// <param name="familyName">The family name.</param>
		/// <param name="athleteGroups">The athlete groups.</param>
		/// <param name="teamId">The team identifier.</param>
		/// <param name="birthDate">The birth date.</param>
		/// <param name="sex">The <see cref="Sex"/>.</param>
		/// <param name="height">The height in meters.</param>
		/// <param name="weight">The weight in kilograms.</param>
		/// <param name="sportSpecificPosition">The sport specific position.</param>
		/// <param name="sport">The <see cref="Sport"/>.</param>
		public AthleteDetail(Guid id, string givenName, string familyName, IEnumerable<Guid> athleteGroups, Guid teamId, DateTime birthDate, Sex sex, decimal height, decimal weight, string sportSpecificPosition, Sport sport, string fullName = null) : base(id, givenName, familyName, athleteGroups, fullName)
		{
			TeamId = teamId;
			BirthDate = birthDate;
			Sex = sex;
			Height = height;
			Weight = weight;
			SportSpecificPosition = sportSpecificPosition;
			Sport = sport;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AthleteDetail"/> class.
		/// </summary>
		public AthleteDetail(AthleteItem athlete) : base(athlete)
		{
			// do nothing
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AthleteDetail"/> class.
		/// </summary>
		public AthleteDetail(AthleteDetail athlete) : this(athlete.Id, athlete.GivenName, athlete.FamilyName, athlete.AthleteGroups, athlete.TeamId, athlete.BirthDate, athlete.Sex, athlete.Height, athlete.Weight, athlete.SportSpecificPosition, athlete.Sport, athlete.Name)
		{
			// do nothing
		}

		/// <summary>
		/// Gets the full name.
		/// </summary>
		[Obsolete("Use Name instead.")]
		public string FullName => Name;

		/// <summary>
		/// Gets or sets the team identifier.
		/// </summary>
		public Guid TeamId
		{
			get => teamId;
			set => SetProperty(ref teamId, value);
		}

		/// <summary>
		/// Gets or sets the birth date.
		/// </summary>
		public DateTime BirthDate
		{
			get => birthDate;
			set => SetProperty(ref birthDate, value);
		}

		/// <summary>
		/// Gets or sets the <see cref="Sex"/>.
		/// </summary>
		public Sex Sex
		{
			get => sex;
			set => SetProperty(ref sex, value);
		}

		/// <summary>
		/// Gets or sets the height in meters.
		/// </summary>
		public decimal Height
		{
			get => height;
			set => SetProperty(ref height, value);
		}

		/// <summary>
		/// Gets or sets the weight in kilograms.
		/// </summary>
		public decimal Weight
		{
			get => weight;
			set => SetProperty(ref weight, value);
		}

		/// <summary>
		/// Gets or sets the sport specific position.
		/// </summary>
		public string SportSpecificPosition
		{
			get => sportSpecificPosition;
			set => SetProperty(ref sportSpecificPosition, value);
		}

		/// <summary>
		/// Gets or sets the <see cref="Sport"/>.
		/// </summary>
		public Sport Sport
		{
			get => sport;
			set => SetProperty(ref sport, value);
		}

		public ObservableCollection<NordBordDevicePosition> NordBordDevicePositions
		{
			get => nordBordDevicePositions;
			set => SetProperty(ref nordBordDevicePositions, value);
		}

		public ObservableCollection<GroinBarDevicePosition> GroinBarDevicePositions
		{
			get => groinBarDevicePositions;
			set => SetProperty(ref groinBarDevicePositions, value);
		}

		public Dictionary<string, string> Links
		{
			get => links;
			set => SetProperty(ref links, value);
		}

		#region Validation Members

		/// <summary>
		/// Gets an error message indicating what is wrong with this object.
		/// </summary>
		[System.Runtime.Serialization.IgnoreDataMember]
		public string Error => string.Join(", ", ValidateAthleteDetail());

		/// <summary>
		/// Gets an error message indicating what is wrong with the specified column.
		/// </summary>
		/// <param name="columnName">Name of the column.</param>
		[System.Runtime.Serialization.IgnoreDataMember]
		public string this[string columnName]
		{
			get
			{
				var invalid = false;

				switch (columnName)
				{
					case nameof(GivenName):
						invalid = string.IsNullOrEmpty(GivenName);
						break;
					case nameof(FamilyName):
						invalid = string.IsNullOrEmpty(FamilyName);
						break;
					case nameof(BirthDate):
						invalid = (BirthDate.Date > DateTime.Now.Date) || (BirthDate.Year < 1900);
						break;
					case nameof(Height):
						invalid = (Height < 0) || (Height > 350);
						break;
					case nameof(Weight):
						invalid = (Weight < 0) || (Weight > 750);
						break;
					case nameof(Sex):
						invalid = (int)Sex < 0;
						break;
				}

				return invalid ? StringUtils.GetAppResourceString($"InvalidAthlete{columnName}", $"Invalid {columnName}") : string.Empty;
			}
		}

		private IReadOnlyCollection<string> ValidateAthleteDetail()
		{
			var errors = new List<string> { this[nameof(GivenName)], this[nameof(FamilyName)], this[nameof(BirthDate)], this[nameof(Height)], this[nameof(Weight)], this[nameof(Sex)] };

			errors.RemoveAll(s => string.IsNullOrEmpty(s));

			return errors.AsReadOnly();
		}

		#endregion Validation Members
	}
}
