/*
 * Holds a player, optionally joined with one roster entry and computed stats, plus a slim view
 * model. PlayerValid checks the person fields and InstanceValid checks the roster entry. Points,
 * Name and NameWithNumber are derived and have no setter, so row mapping that skips unwritable
 * properties leaves them alone.
 */
using System;

namespace MELSAVEL.Player {
	public class Model
	{
		// primary database fields
		public int PlayerId { get; set; }
		public int? ProfileId { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public DateTime? BirthDate { get; set; }
		public string HomeCity { get; set; }
		public string HomeRegion { get; set; }
		public int? Height { get; set; }
		public int? Weight { get; set; }
		public bool? LeftHanded { get; set; }

		// roster entry (PlayerToTeam)
		public int InstanceId { get; set; }
		public int TeamId { get; set; }
		public int SeasonId { get; set; }
		public int? Number { get; set; }
		public string Position { get; set; }

		// stats, calculated
		public int Goals { get; set; }
		public int Assists { get; set; }
		/// <summary>
		/// For example, 3 goals and 2 assists give 5.
		/// </summary>
		public int Points { get { return Goals + Assists; } }
		public int Pim { get; set; }
		public int GamesPlayed { get; set; }

		public string Name { get { return FirstName + " " + LastName; } }
		/// <summary>
		/// For example, Number 9 prefixes "#9 " to the name; a null number gives the bare name.
		/// </summary>
		public string NameWithNumber { get { return Number.HasValue ? "#" + Number + " " + Name : Name; } }

		public bool PlayerValid()
		{
			if (PlayerId < 0)
				return false;

			if (string.IsNullOrWhiteSpace(FirstName) || string.IsNullOrWhiteSpace(LastName))
				return false;

			// A null Height or Weight compares false, so missing values pass.
			if (Height < 0 || Weight < 0)
				return false;

			return true;
		}

		public bool InstanceValid()
		{
			if (InstanceId < 0)
				return false;

			if (PlayerId <= 200)
				return false;

			if (TeamId <= 0 || SeasonId <= 0)
				return false;

			// A null number is allowed; otherwise it must be 0 to 199.
			if (Number != null && (Number < 0 || Number > 199))
				return false;

			return true;
		}
	}

	public class ViewModel
	{
		public int PlayerId { get; set; }
		public int TeamId { get; set; }
		public string Name { get; set; }
		public int? Number { get; set; }
	}
}
