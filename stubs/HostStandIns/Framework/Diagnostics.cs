/*
 * Stand-in for the host's Torderel.Framework.Diagnostics (argument guard) and
 * Torderel.Framework.ServiceBus.Contracts (the Productivity data contract).
 */
using System;
using System.Runtime.Serialization;

namespace Torderel.Framework.Diagnostics
{
    public static class Guard
    {
        public static void ArgumentNotNull(object argument, string name)
        {
            if (argument == null) throw new ArgumentNullException(name);
        }
    }
}

namespace Torderel.Framework.ServiceBus.Contracts
{
    [DataContract(Namespace = "http://xml.torderel.de/pws/basis/dbm")]
    public class Productivity
    {
    }
}
