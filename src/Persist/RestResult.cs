namespace MelleZo.Persist
{
	/// <summary>
	/// Class for restful result
	/// </summary>
	public class RestResult
	{
		/// <summary>
		/// The wrapped result
		/// </summary>
		private RestfulResult _result = null;

		/// <summary>
		/// Gets or sets the result byte array
		/// </summary>
		public byte[] Result
		{
			// Result reads and writes through _result, which starts null. One of the RestfulResult
			// properties must be set first, or this throws NullReferenceException.
			get
			{
				return this._result.Result;
			}

			set
			{
				this._result.Result = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the CustomResult for read operation
		/// </summary>
		public RestfulResult ReadResult
		{ 
			// Every operation property below reads and writes the same _result, so assigning any
			// one replaces what all the others return.
			get
			{
				return this._result;
			}
			set
			{
				this._result = value;
			}
		}

		/// <summary>
		/// Gets or sets the CustomResult for read list operation
		/// </summary>
		public RestfulResult ReadListResult
		{
			get
			{
				return this._result;
			}
			set
			{
				this._result = value;
			}
		}

		/// <summary>
		/// Gets or sets the CustomResult for read list filtered by fields operation
		/// </summary>
		public RestfulResult ReadListFilterFieldsResult
		{
			get
			{
				return this._result;
			}
			set
			{
				this._result = value;
			}
		}

		/// <summary>
		/// Gets or sets the CustomResult for read list filtered read list filtered by where clause oeration
		/// </summary>
		public RestfulResult ReadListFilterWhereResult
		{
			get
			{
				return this._result;
			}
			set
			{
				this._result = value;
			}
		}

		/// <summary>
		/// Gets or sets the CustomResult for delete operation
		/// </summary>
		public RestfulResult DeleteResult
		{
			get
			{
				return this._result;
			}
			set
			{
				this._result = value;
			}
		}

		/// <summary>
		/// Gets or sets the CustomResult for save/update operation
		/// </summary>
		public RestfulResult SaveResult
		{
			get
			{
				return this._result;
			}
			set
			{
				this._result = value;
			}
		}

		/// <summary>
		/// Gets or sets the CustomResult for special operation
		/// </summary>
		public RestfulResult ExecuteSpecialResult
		{
			get
			{
				return this._result;
			}
			set
			{
				this._result = value;
			}
		}
	}
}
