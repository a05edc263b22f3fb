using System.Runtime.Serialization;

namespace MelleZo.Persist
{
	/// <summary>
	/// Class for restful aditional result
	/// </summary>
	[DataContract(Namespace = "http://www.vendor.example")]
	public class RestfulResult
	{
		/// <summary>
		/// Gets or sets the result byte array
		/// </summary>
		[DataMember]
		public byte[] Result
		{
			// As a DataMember, this is serialized together with Messaggio under the contract's
			// namespace.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the message of the result byte array
		/// </summary>
		[DataMember]
		public string Messaggio
		{
			get;
			set;
		}
		
	}
}
