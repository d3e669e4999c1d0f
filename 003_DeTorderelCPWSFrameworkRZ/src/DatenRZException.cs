/*
 * Defines the exception type for errors in the computing-centre data exchange. It adds no data of
 * its own and only passes the message, the inner exception and the serialization data on to
 * Exception.
 */
using System;

namespace De.Torderel.CPWS.Framework.RZ
{
    [Serializable]
    public class DatenRZException : Exception
    {
        #region Konstruktoren

        public DatenRZException()
        {
        }

        public DatenRZException(string msg) : base(msg)
        {
        }

        public DatenRZException(string msg, Exception ex) : base(msg, ex)
        {
        }

        protected DatenRZException(System.Runtime.Serialization.SerializationInfo si, System.Runtime.Serialization.StreamingContext sc) : base(si, sc)
        {
        }

        #endregion Konstruktoren
    }
}
