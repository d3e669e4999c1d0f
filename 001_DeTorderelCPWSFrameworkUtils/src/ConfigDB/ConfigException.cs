/*
 * Exception type raised by the ConfigDB layer, for example when ConfigDBNet finds no entry for a
 * requested property; the protected constructor supports serialization.
 */
using System;
using System.Runtime.Serialization;

namespace De.Torderel.CPWS.Framework.Utils.ConfigDB
{
  /// <summary>
  /// Exception to wrap all exception which may raise in the ConfigDbNet
  /// </summary>
  [Serializable]
  public class ConfigException : Exception
  {
    public ConfigException()
    {
    }

    public ConfigException(string msg) : base(msg)
    {
    }

    public ConfigException(string msg, Exception ex) : base(msg, ex)
    {
    }
    protected ConfigException(SerializationInfo si, StreamingContext sc) : base(si,sc)
    {
    }
	}
}
