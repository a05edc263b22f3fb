using System;
using System.Collections;
using System.Collections.Generic;

namespace MelleZo.Persist
{
	/// <summary>
	/// Class borderline between entities and store to read or write a single unit to store and instantiate an entity collegiate to a persist unit
	/// </summary>
	public class PersistUnit
	{
		private PersistUnit _ref = null;

		/// <summary>
		/// Starts non-null so FieldsValue can be read at once; its setter accepts null and replaces
		/// this table.
		/// </summary>
		private Hashtable _fields = new Hashtable();

		/// <summary>
		/// Initializes a new instance of PersistUnit
		/// </summary>
		public PersistUnit()
		{
			// Starts as an empty list rather than null; the setter can still store null.
			FieldsInfo = new List<PersistFieldInfo>();
		}
		
		/// <summary>
		/// Gets or sets the persist type of the unit
		/// </summary>
		public PersistUnitType Type
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the status of the unit
		/// </summary>
		public PersistUnitStatus Status
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the sys name of the unit or table name or file name
		/// </summary>
		public string Name
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets identity key of the unit
		/// </summary>
		public int Id
		{
			get;
			set;
		}
		
		/// <summary>
		/// Gets or sets reference key of identity in other unit (if defined)
		/// </summary>
		public int IdReference
		{
			get;
			set;
		}
				
		/// <summary>
		/// Gets or sets the reference unit to another unit
		/// </summary>
		public PersistUnit Reference
		{
			get
			{
				return this._ref; 
			}

			set
			{
				// A non-null unit copies its Id once, at assignment; setting null clears the
				// reference but leaves the previous IdReference unchanged.
				if (value != null)
					this.IdReference = value.Id;
				
				this._ref = value; 
			}
		}

		/// <summary>
		/// Gets or sets locking flag
		/// </summary>
		public bool Lockable
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets unique id
		/// </summary>
		public Guid Uid
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets version
		/// </summary>
		public string Version
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets username of locker
		/// </summary>
		public string UserNameLock
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the machine name of the locker
		/// </summary>
		public string MachineNameLock
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the blob field of the unit
		/// </summary>
		public byte[] Blob
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether this PersistUnit use store transaction
		/// </summary>
		public bool UseTransaction
		{
			get;
			set;
		}

		/// <summary>
		/// Clones this instance
		/// </summary>
		/// <returns></returns>
		public PersistUnit Clone()
		{
			// MemberwiseClone is shallow: Reference, Blob and the other reference-typed members
			// stay shared with the original instance.
			PersistUnit p = (PersistUnit)this.MemberwiseClone();
			
			// Only these two members go through Serializzatore; every other member keeps whatever
			// the memberwise copy gave it.
			p._fields = Serializzatore<Hashtable>.BinaryClone(this._fields);
			p.FieldsInfo = Serializzatore<List<PersistFieldInfo>>.BinaryClone(this.FieldsInfo);
			
			return p;
		}

		/// <summary>
		/// Gets or sets a collections of infos about fiedls
		/// </summary>
		public List<PersistFieldInfo> FieldsInfo
		{
			get;
			set;
		}


		/// <summary>
		/// Gets or sets last modify
		/// </summary>
		public DateTime LastMod
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets a <see cref="Hashtable"/> of fields
		/// </summary>
		public Hashtable FieldsValue
		{
			get { return this._fields; }
			set { this._fields = value; }
		}
	}
}
