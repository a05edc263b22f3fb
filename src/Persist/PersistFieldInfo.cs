using System;

namespace MelleZo.Persist
{
	/// <summary>
	/// Class describing a field info
	/// </summary>
	public class PersistFieldInfo
	{
		/// <summary>
		/// Initializes a new instance of a PersistFieldInfo
		/// </summary>
		public PersistFieldInfo()
		{
		}

		/// <summary>
		/// Gets or sets the name of the field
		/// </summary>
		public string Name
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the type of the field
		/// </summary>
		public Type Tipo
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the length of the field
		/// </summary>
		public int Length
		{
			// No range is checked here, so a zero or negative length is stored as given and left
			// for callers to interpret.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the not null status of the field
		/// </summary>
		public bool NotNull
		{
			get;
			set;
		}
	}
}
