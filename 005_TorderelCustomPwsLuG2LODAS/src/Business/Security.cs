/*
 * Decides whether the current thread's user may start the L2L component and the configured Lod
 * component, and whether a given consultant and client number pair is permitted for them. The
 * constructor reads the user from Thread.CurrentPrincipal and extends the principal through
 * Common.SecurityManager for every component that the checks later query. Program-start checks ask
 * Common.AuthorizationService directly. Consultant/client checks fetch each component's policy
 * list once, cache it in this instance, and evaluate allow and deny entries against number ranges.
 * Every check returns false when no authorization service is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

using Torderel.Framework.Security;
using Torderel.Framework.Security.Authorization;
using Torderel.Framework.Security.DataObjectLocking;

namespace Torderel.Custom.Pws.LuG2LODAS.Business
{
  /// <summary>
  /// Description of Security: Checks rights for user
  /// </summary>
  public class Security
  {
    /// <summary>
    /// Entries with this role take part in every consultant/client check, whatever their component,
    /// but only when they carry consultant/client data.
    /// </summary>
    private const string GlobalNukoRole = "0000";

    private const string L2LComponentId =   "P0000130";   //  13 = Lohn & Gehalt an LODAS
    private const string L2LClientRole =    "0010";
    private const string L2LComponentVersion = "1.0";

    /// <summary>
    /// LodComponentId and LodComponentVersion are used together as the fallback when
    /// Common.LODASConfig supplies no component id.
    /// </summary>
    private const string LodComponentId = "P0000004";
    private const string LodCompactComponentId = "P0000042";         // Kompaktversion
    private const string LodClientRole = "0111";
    private const string LodComponentVersion = "2.0";

    private const string PwsComponentId =   "P0000028";   //  28 = PWS
    private const string PwsClientRole =    "0101";       //  Starten und Übernehmen
    private const string PwsComponentVersion = "1.0";

    private const string LohnComponentId = "P0000030";          //LODAS-Lizensierungsinformationen?
    private const string LohnCompactComponentId = "P0000047";   // Kompaktversion
    private const string LohnClientRole =   "0101";
    private const string LohnComponentVersion = "1.0";

    private readonly string _userName;
    private readonly string _authenticationType;

    /// <summary>
    /// Policy lists keyed by component id, filled lazily by IsInRole and never refreshed, so later
    /// checks reuse the first fetched result for the lifetime of this instance.
    /// </summary>
    private readonly Dictionary<string, AuthorizationInfo> _authorizationInfos;

    public string UserName
    {
      get
      {
        return _userName;
      }
    }

    public string AuthenticationType
    {
      get { return _authenticationType; }
    }

    /// <summary>
    /// Constructor, Initializes object with current user name and authorisation type and prepares
    /// CC connections.
    /// </summary>
    public Security()
    {
      _authorizationInfos = new Dictionary<string, AuthorizationInfo>();

      // The identity is captured once, so the object must be created on a thread whose principal
      // is already the signed-in user; later principal changes do not reach UserName.
      _authenticationType = Thread.CurrentPrincipal.Identity.AuthenticationType;
      _userName = Thread.CurrentPrincipal.Identity.Name;

      string compIdLodas = Common.LODASConfig?.ComponentId;
      string regVersionLodas = Common.LODASConfig?.RegVersion;

      // Only a missing component id triggers the fallback, and then the version is replaced as
      // well, so id and version come from the same source.
      if (compIdLodas == null)
      {
        compIdLodas = LodComponentId;
        regVersionLodas = LodComponentVersion;
      }

      // Extends the principal for every component the Check methods query, once per instance.
      ExtendPrinciples(compIdLodas, regVersionLodas);
    }

    /// <summary>
    /// Überprüft die Berechtigung des aktuellen CC-Users für den L2L-Start.
    /// </summary>
    /// <returns>true: Aufruf von L2L erlaubt</returns>
    public bool CheckProgL2L()
    {
      return IsApplicationAllowed(L2LComponentId);
    }

    /// <summary>
    /// Überprüft die Berechtigung des aktuellen CC-Users für den Lodas- bzw. LodasCompact-Start.
    /// </summary>
    /// <returns>true: Aufruf vom Lod(c)as erlaubt</returns>
    public bool CheckProgLod()
    {
      // Uses the same fallback as the constructor, so the start check targets the component the
      // principal was extended for.
      string compIdLodas = GetLodasComponentId();

      return IsApplicationAllowed(compIdLodas);
    }

    /// <summary>
    /// Überprüft die Berechtigungen des aktuellen CC-Users für einen L2L-Start auf einem Mandanten.
    /// </summary>
    /// <returns>true: Aufruf von L2L erlaubt</returns>
    public bool CheckObL2L(int berater, int mandant)
    {
      if (Common.AuthorizationService == null)
      {
        return false;
      }

      // Matching entries in either component's policy list can grant access, and a matching deny
      // in either one blocks it.
      Dictionary<string, string> componentRoles = new Dictionary<string, string>
      {
        { L2LComponentId, L2LClientRole },
        { PwsComponentId, PwsClientRole }
      };

      return IsInRole(componentRoles, berater, mandant);
    }

    /// <summary>
    /// Überprüft die Berechtigungen des aktuellen CC-Users für einen LODAS- bzw. LODAScompactStart auf einem Mandanten.
    /// </summary>
    /// <returns>true: Aufruf vom Lod(c)as erlaubt</returns>
    public bool CheckObLodas(int berater, int mandant)
    {
      if (Common.AuthorizationService == null)
      {
        return false;
      }

      string compIdLodas = GetLodasComponentId();

      Dictionary<string, string> componentRoles = new Dictionary<string, string>
      {
        { compIdLodas, LodClientRole},
        { PwsComponentId, PwsClientRole},
      };

      // The standard Lod id pairs with LohnComponentId; any other id, including the compact one,
      // pairs with LohnCompactComponentId.
      if (compIdLodas == LodComponentId)
      {
        componentRoles.Add(LohnComponentId, LohnClientRole);
      }
      else
      {
        componentRoles.Add(LohnCompactComponentId, LohnClientRole);
      }

      return IsInRole(componentRoles, berater, mandant);
    }

    /// <summary>
    /// Prüft die vorhandenen Rollen für einen Kanzlei-Mandanten Eintrag (berater, mandant)
    /// gegen die zu prüfenden Rollen (componentRoles).
    /// <br/>
    /// Wird der RECHT-Satz des Mandanten ausgewertet, hat der DENY-Eintrag immer 
    /// Vorrang vor einem ALLOW-Eintrag. "Deny" ist dann immer auszuwählen, wenn "Allow" verweigert werden soll.
    /// 
    /// </summary>
    private bool IsInRole(Dictionary<string, string> componentRoles, int berater, int mandant)
    {
      // The result is the OR over all components: one component whose default or matching allow
      // entry covers the pair is enough, unless a deny is hit.
      bool allowed = false;

      foreach (var item in componentRoles)
      {
        AuthorizationInfo authorizationResult;

        if (_authorizationInfos.ContainsKey(item.Key))
        {
          authorizationResult = _authorizationInfos[item.Key];
        }
        else
        {
          ResourceInfo resourceInfo = ResourceInfo.CreateResourceInfoForListOfAuthorizationEntriesRequest(item.Key);
          authorizationResult = Common.AuthorizationService.GetPolicies(resourceInfo);
          _authorizationInfos.Add(item.Key, authorizationResult);
        }

        // A default of Allow grants this component before any entry is checked, so after that only
        // a deny entry can change the outcome.
        bool allowedLocal = (authorizationResult.DefaultAuthorizationState == AuthorizationState.Allow);

        foreach (AuthorizationEntry authorizationEntry in authorizationResult.AuthorizationEntryCollection)
        {
          // An entry counts only if it has consultant/client data, and then if its component and
          // role equal any pair in componentRoles, even one belonging to another component than
          // the list being scanned, or if it has GlobalNukoRole.
          if ((componentRoles.ContainsKey(authorizationEntry.ComponentId) && componentRoles[authorizationEntry.ComponentId] == authorizationEntry.Role ||
              authorizationEntry.Role == GlobalNukoRole) && authorizationEntry.DataDescription?.DataType == AuthorizationEntryDataType.ConsultatntClient)
          {
            if (authorizationEntry.AuthorizationState == AuthorizationState.Allow)
            {
              // Allow entries grant only when both numbers fall within the entry's ranges, and
              // they never take back a grant already made.
              allowedLocal = allowedLocal || CheckAuthenticationEntry(authorizationEntry, berater, mandant).Allowed;
            }
            else
            {
              // A deny returns false at once for all components and skips the rest, so a deny
              // beats any allow regardless of order.
              if (!CheckAuthenticationEntry(authorizationEntry, berater, mandant).Allowed)
              {
                return false; // Ein DENY reicht für ein globales Verweigern
              }
            }
          }
        }

        allowed |= allowedLocal;
      }

      return allowed;
    }

    /// <summary>
    /// Prüft die vorhandenen Rechte für einen Kanzlei-Mandanten Eintrag (berater, mandant)
    /// gegen vorhandene Rechte
    /// </summary>
    private CheckAuthorizationEntriesResult CheckAuthenticationEntry(AuthorizationEntry authorizationEntry, int berater, int mandant)
    {
      CheckAuthorizationEntriesResult checkAuthorizationEntriesResult = null;

      if (authorizationEntry == null)
      {
        throw new ArgumentException("AuthorizationEntry is null.");
      }

      // Throws ArgumentException for a null entry or for any data type other than
      // ConsultatntClient.
      if (authorizationEntry.DataDescription.DataType != AuthorizationEntryDataType.ConsultatntClient)
      {
        throw new ArgumentException("AuthorizationEntry DataType is not ConsultatntClient");
      }

      ConsultantClientDescriptor consultantClientDescriptor = (ConsultantClientDescriptor) authorizationEntry.DataDescription;

      // CheckRange inverts its result for Deny, so Allowed is false only when both berater and
      // mandant lie inside the ranges. Example: consultant 100 to 200 with client *, berater 150
      // and mandant 7: both range checks give false, the OR is false, and the caller denies. With
      // berater 300 the result is true and the entry has no effect.
      if (authorizationEntry.AuthorizationState == AuthorizationState.Deny)
      {
        checkAuthorizationEntriesResult = new CheckAuthorizationEntriesResult(
          CheckRange(consultantClientDescriptor.ConsultantFrom, consultantClientDescriptor.ConsultantTo, berater, authorizationEntry.AuthorizationState) ||
          CheckRange(consultantClientDescriptor.ClientFrom, consultantClientDescriptor.ClientTo, mandant, authorizationEntry.AuthorizationState),
          authorizationEntry.AuthorizationState
        );
      }
      else
      {
        // For Allow both ranges must hold. For example, consultant 100 to 200 with client 1 to 50
        // grants berater 150 with mandant 7, but not with mandant 60.
        checkAuthorizationEntriesResult = new CheckAuthorizationEntriesResult(
          CheckRange(consultantClientDescriptor.ConsultantFrom, consultantClientDescriptor.ConsultantTo, berater, authorizationEntry.AuthorizationState) &&
          CheckRange(consultantClientDescriptor.ClientFrom, consultantClientDescriptor.ClientTo, mandant, authorizationEntry.AuthorizationState),
          authorizationEntry.AuthorizationState
        );
      }

      return checkAuthorizationEntriesResult;
    }

    private bool IsApplicationAllowed(string componentId)
    {
      if (Common.AuthorizationService == null)
      {
        return false;
      }

      // Not cached, so every start check goes to the service.
      var resourceInfo = ResourceInfo.CreateResourceInfoForApplicationRequest(componentId);
      return Common.AuthorizationService.IsAllowed(resourceInfo);
    }

    private bool CheckRange(string startValue, string endValue, int checkValue, AuthorizationState authorizationState)
    {
      int startValueLocal;
      int endValueLocal;

      // A start of * means 0, so negative numbers never fall in such a range.
      if (startValue == "*")
      {
        startValueLocal = 0;
      }
      else
      {
        // An unparsable bound stops an attached debugger and returns false before the Deny
        // inversion, whatever the state.
        if (!int.TryParse(startValue, out startValueLocal))
        {
          Debugger.Break();
          return false;
        }
      }

      // An end of *, or a start of * with an empty end, opens the range up to int.MaxValue. An
      // empty end after a numeric start makes a single-value range: start 42 with an empty end
      // matches only 42.
      if (endValue == "*" || startValue == "*" && endValue == string.Empty)
      {
        endValueLocal = int.MaxValue;
      }
      else if (endValue == string.Empty && startValueLocal >= 0 && startValueLocal < int.MaxValue)
      {
        endValueLocal = startValueLocal;
      }
      else
      {
        if (!int.TryParse(endValue, out endValueLocal))
        {
          Debugger.Break();
          return false;
        }
      }

      // Both ends are inclusive: start 10 and end 20 match 10 and 20, but not 21.
      bool result = startValueLocal <= checkValue && !(endValueLocal < checkValue);

      if (authorizationState == AuthorizationState.Deny)
      {
        // For Deny, true means outside the range, which lets CheckAuthenticationEntry combine the
        // two deny ranges with OR.
        result = !result;
      }

      return result;
    }

    private string GetLodasComponentId()
    {
      string compIdLodas = Common.LODASConfig?.ComponentId;

      // Same fallback as the constructor, but without the version.
      return compIdLodas ?? LodComponentId;
    }

    private void ExtendPrinciples(string compIdLodas, string regVersionLodas)
    {
      Common.SecurityManager.ExtendPrincipal(compIdLodas, string.Empty, regVersionLodas, AuthorizationEntryScope.All);

      Common.SecurityManager.ExtendPrincipal(L2LComponentId, string.Empty, L2LComponentVersion, AuthorizationEntryScope.All);
      Common.SecurityManager.ExtendPrincipal(PwsComponentId, string.Empty, PwsComponentVersion, AuthorizationEntryScope.All);

      // Only the exact compact Lod id selects the compact Lohn component; any other id extends
      // LohnComponentId.
      if (compIdLodas == LodCompactComponentId)
      {
        Common.SecurityManager.ExtendPrincipal(LohnCompactComponentId, string.Empty, LohnComponentVersion, AuthorizationEntryScope.All);
      }
      else
      {
        Common.SecurityManager.ExtendPrincipal(LohnComponentId, string.Empty, LohnComponentVersion, AuthorizationEntryScope.All);
      }
    }

    private bool CheckFunction(string componentId, string role)
    {
      if (Common.AuthorizationService == null)
      {
        return false;
      }

      // Builds a resource URI from component#role under L2LComponentId and asks for FullAccess,
      // passing no explicit principal and no context.
      var resourceInfo = ResourceInfo.CreateResourceInfoForNonOrdinalResourceRequest(L2LComponentId,
        Common.AuthorizationService.GenerateResourceUriFromRole(componentId + "#" + role, componentId), false);

      return Common.AuthorizationService.IsAllowed((TorderelPrincipal) null, resourceInfo, "FullAccess", (Context) null);
    }
    
    /// <summary>
    /// Holds the outcome of one entry's range check; callers read only Allowed.
    /// </summary>
    private class CheckAuthorizationEntriesResult
    {
      public CheckAuthorizationEntriesResult(bool allowed, AuthorizationState authorizationState)
      {
        Allowed = allowed;
        AuthorizationState = authorizationState;
      }

      public bool Allowed { get; private set; }
      private AuthorizationState AuthorizationState { get; set; }
    }
  }
}
