/*
 * Stand-in for the host's security services (Torderel.Framework.Security, .Authorization,
 * .DataObjectLocking). The policies come from the <Authorization> element of HostSettings.xml:
 *   <Application ComponentId=".." State="Allow|Deny"/>        start permission of a component
 *   <Policies ComponentId=".." Default="Allow|Deny">           the component's policy list
 *     <Entry ComponentId=".." Role=".." State="Allow|Deny" ConsultantFrom=".." ConsultantTo=".."
 *            ClientFrom=".." ClientTo=".."/>
 * Nothing is granted that the settings do not name; the program's own Security class evaluates
 * the entries.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Xml.Linq;
using Torderel.Framework.Security.Authorization;

namespace Torderel.Framework.Security
{
    public enum AuthorizationEntryScope
    {
        All
    }

    public class TorderelPrincipal : GenericPrincipal
    {
        public TorderelPrincipal(IIdentity identity) : base(identity, new string[0])
        {
        }
    }

    public class Context
    {
    }

    /// <summary>Extends the signed-in user's principal by the components it is asked about.</summary>
    public class SecurityManager
    {
        private readonly HashSet<string> _components = new HashSet<string>();

        public void ExtendPrincipal(string componentId, string subComponentId, string version, AuthorizationEntryScope scope)
        {
            lock (_components) _components.Add(componentId);
        }
    }
}

namespace Torderel.Framework.Security.DataObjectLocking
{
    internal static class DataObjectLockingMarker
    {
    }
}

namespace Torderel.Framework.Security.Authorization
{
    public enum AuthorizationState
    {
        Deny,
        Allow
    }

    public enum AuthorizationEntryDataType
    {
        None,
        ConsultatntClient
    }

    public class DataDescription
    {
        public AuthorizationEntryDataType DataType { get; protected set; }
    }

    public class ConsultantClientDescriptor : DataDescription
    {
        public ConsultantClientDescriptor()
        {
            DataType = AuthorizationEntryDataType.ConsultatntClient;
        }

        public string ConsultantFrom { get; set; }
        public string ConsultantTo { get; set; }
        public string ClientFrom { get; set; }
        public string ClientTo { get; set; }
    }

    public class AuthorizationEntry
    {
        public string ComponentId { get; set; }
        public string Role { get; set; }
        public AuthorizationState AuthorizationState { get; set; }
        public DataDescription DataDescription { get; set; }
    }

    public class AuthorizationInfo
    {
        public AuthorizationState DefaultAuthorizationState { get; set; }
        public List<AuthorizationEntry> AuthorizationEntryCollection { get; } = new List<AuthorizationEntry>();
    }

    public class ResourceInfo
    {
        public string ComponentId { get; private set; }
        public string ResourceUri { get; private set; }

        public static ResourceInfo CreateResourceInfoForListOfAuthorizationEntriesRequest(string componentId)
        {
            return new ResourceInfo { ComponentId = componentId };
        }

        public static ResourceInfo CreateResourceInfoForApplicationRequest(string componentId)
        {
            return new ResourceInfo { ComponentId = componentId };
        }

        public static ResourceInfo CreateResourceInfoForNonOrdinalResourceRequest(string componentId, string resourceUri, bool ordinal)
        {
            return new ResourceInfo { ComponentId = componentId, ResourceUri = resourceUri };
        }
    }

    public class AuthorizationService
    {
        private readonly XElement _settings;

        public AuthorizationService(HostSettings settings)
        {
            _settings = settings.Root.Element("Authorization") ?? new XElement("Authorization");
        }

        private static bool Allows(XElement el)
        {
            return el != null && (string)el.Attribute("State") == "Allow";
        }

        /// <summary>May the signed-in user start the component (or use the resource)?</summary>
        public bool IsAllowed(ResourceInfo resource)
        {
            if (resource.ResourceUri != null)
            {
                return Allows(_settings.Elements("Resource").FirstOrDefault(e => (string)e.Attribute("Uri") == resource.ResourceUri));
            }
            return Allows(_settings.Elements("Application").FirstOrDefault(e => (string)e.Attribute("ComponentId") == resource.ComponentId));
        }

        public bool IsAllowed(TorderelPrincipal principal, ResourceInfo resource, string right, Context context)
        {
            return IsAllowed(resource);
        }

        public string GenerateResourceUriFromRole(string role, string componentId)
        {
            return "role://" + componentId + "/" + role;
        }

        /// <summary>The policy list of a component; a component without one denies by default.</summary>
        public AuthorizationInfo GetPolicies(ResourceInfo resource)
        {
            var info = new AuthorizationInfo { DefaultAuthorizationState = AuthorizationState.Deny };
            var policies = _settings.Elements("Policies").FirstOrDefault(e => (string)e.Attribute("ComponentId") == resource.ComponentId);
            if (policies == null)
            {
                return info;
            }
            info.DefaultAuthorizationState = (string)policies.Attribute("Default") == "Allow" ? AuthorizationState.Allow : AuthorizationState.Deny;
            foreach (var e in policies.Elements("Entry"))
            {
                info.AuthorizationEntryCollection.Add(new AuthorizationEntry
                {
                    ComponentId = (string)e.Attribute("ComponentId"),
                    Role = (string)e.Attribute("Role"),
                    AuthorizationState = Allows(e) ? AuthorizationState.Allow : AuthorizationState.Deny,
                    DataDescription = new ConsultantClientDescriptor
                    {
                        ConsultantFrom = (string)e.Attribute("ConsultantFrom") ?? "*",
                        ConsultantTo = (string)e.Attribute("ConsultantTo") ?? "",
                        ClientFrom = (string)e.Attribute("ClientFrom") ?? "*",
                        ClientTo = (string)e.Attribute("ClientTo") ?? ""
                    }
                });
            }
            return info;
        }
    }
}
