using System;
using System.Runtime.Serialization;

namespace De.Torderel.CPWS.Framework.RZ.DatenRZ
{
	/// <summary>
	/// Exception for modul DatenRZ
	/// </summary>
	[Serializable]
	public class DatenRZException : Exception
	{
		
		/// <summary>
		/// Constructor
		/// </summary>
		public DatenRZException()
			: base()
		{
		
		}
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="msg">the message to show</param>
		public DatenRZException(string msg)
			: base(msg)
		{
		
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="msg">the message to show</param>
		/// <param name="ex">the exception to handle</param>
		public DatenRZException(string msg, Exception ex)
			: base(msg, ex)
		{
		
		}

		/// <summary>
		/// Constructor for the serialization
		/// </summary>
		/// <param name="si">Serializationsinformation</param>
		/// <param name="sc">Streamingcontext</param>
		protected DatenRZException(SerializationInfo si, StreamingContext sc)
			: base(si, sc)
		{
		
		}
	}
}
