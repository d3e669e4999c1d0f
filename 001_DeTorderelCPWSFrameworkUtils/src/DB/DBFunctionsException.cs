/*
 * Gives database helper code its own exception type, which adds nothing to Exception and only
 * forwards messages, inner exceptions and serialized state to its base.
 */
using System;
using System.Runtime.Serialization;

namespace De.Torderel.CPWS.Framework.Utils.DB
{
    [Serializable()]
    public class DBFunctionsException : Exception
    {
        public DBFunctionsException()
            : base()
        {
        }

        public DBFunctionsException(string msg)
            : base(msg)
        {
        }

        public DBFunctionsException(string msg, Exception ex)
            : base(msg, ex)
        {
        }

        /// <summary>
        /// Restores the exception from serialized data; together with the Serializable attribute
        /// this lets instances be serialized.
        /// </summary>
        protected DBFunctionsException(SerializationInfo si, StreamingContext sc)
            : base(si, sc)
        {
        }
    }
}
