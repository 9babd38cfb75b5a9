using Prism.Mvvm;
using System;
using Prirarel.RalriVex.Core.Models.Enums;

namespace Prirarel.RalriVex.Core.Models
{
	/// <summary>
	/// Device position class, stores athlete ids among their runtime properties.
	/// </summary>
	public abstract class DevicePosition : BindableBase
	{
		private Guid athleteId;
		private Movement movement;
		private Joint joint;

		public DevicePosition()
		{
			// do nothing
		}

		/// <summary>
		/// Gets or sets the athlete identifier.
		/// </summary>
		public Guid AthleteId
		{
			get => athleteId;
			set => SetProperty(ref athleteId, value);
		}

		/// <summary>
		/// Gets or sets the device movement.
		/// </summary>
		public Movement Movement
		{
			get => movement;
			set => SetProperty(ref movement, value);
		}

		/// <summary>
		/// Gets or sets the device joint.
		/// </summary>
		public Joint Joint
		{
			get => joint;
			set => SetProperty(ref joint, value);
		}
	}
}
