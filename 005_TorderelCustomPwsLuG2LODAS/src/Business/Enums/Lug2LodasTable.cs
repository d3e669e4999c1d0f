/*
 * Names the temporary tables in a fixed order: 29 MDT-prefixed entries, then 45 PSD-prefixed ones,
 * between TBL_TMP_FIRST and TBL_TMP_LAST.
 */
#region

using Torderel.Custom.Pws.LuG2LODAS.Business.Xml;

#endregion

namespace Torderel.Custom.Pws.LuG2LODAS.Business.Enums
{
    public enum Lug2LodasTable
    {
        /// <summary>
        /// Values are implicit and count up from 0 here, so TBL_TMP_LAST is 75. Inserting or
        /// removing a member shifts every later value and changes any number that is stored or
        /// compared for those members.
        /// </summary>
        TBL_TMP_FIRST,
        TBL_TMP_MDT_ADR_DATEN,
        TBL_TMP_MDT_BANKVERBINDUNG,
        TBL_TMP_MDT_SV,
        TBL_TMP_MDT_STEUER,
        TBL_TMP_MDT_FIBU_KONTEN_BASIS,
        TBL_TMP_MDT_FIBUKONTO,
        TBL_TMP_MDT_FIBULOHNART,
        TBL_TMP_MDT_FIBU_SONSTKONTEN,
        TBL_TMP_MDT_ARBEITSZEIT_SONST,
        TBL_TMP_MDT_KRANKENKASSE_GESAMT,
        TBL_TMP_MDT_KRANKENKASSE_VW,
        TBL_TMP_MDT_KRANKENKASSE_VB,
        TBL_TMP_MDT_ZAHLUNGSERSTELLUNG,
        TBL_TMP_MDT_UMLAGE,
        TBL_TMP_MDT_FIRMENWAGEN,
        TBL_TMP_MDT_BETRIEBSSTAETTE,
        TBL_TMP_MDT_KOSTENSTELLE,
        TBL_TMP_MDT_KOSTENTRAEGER,
        TBL_TMP_MDT_ABTEILUNG,
        TBL_TMP_MDT_AZK,
        TBL_TMP_MDT_BNW,
        TBL_TMP_MDT_BNW_Differenz,
        TBL_TMP_MDT_Bank_Zahlungsarten,
        TBL_TMP_MDT_ANOBEMERKUNG,
        TBL_TMP_MDT_LST_ANMELDUNG,
        TBL_TMP_MDT_LOHNSTEUERBESCHEINIGUNG,
        TBL_TMP_MDT_LST_ANMELDEZEITRAUM,
        TBL_TMP_MDT_LST_MITARBEITER_ANZAHL,
        TBL_TMP_MDT_UNFALLVERSICHERUNG,
        /// <summary>
        /// The PSD-prefixed entries start at value 30 and run to 74.
        /// </summary>
        TBL_TMP_PSD_MITARBEITER,
        TBL_TMP_PSD_INDIVIDUELLEFELDER,
        TBL_TMP_PSD_ANOREGISTRIERUNG,
        TBL_TMP_PSD_MA_BANK,
        TBL_TMP_PSD_TAETIGKEIT,
        TBL_TMP_PSD_ARBEITSZEIT_REGELM,
        TBL_TMP_PSD_KSTELLEN_VERTEIL,
        TBL_TMP_PSD_SONSTIGES,
        TBL_TMP_PSD_SBA,
        TBL_TMP_PSD_SV_VERSBEZ,
        TBL_TMP_PSD_FREIBETRAG,
        TBL_TMP_PSD_FIRMENWAGEN,
        TBL_TMP_PSD_STEUER,
        TBL_TMP_PSD_PFAENDUNG,
        TBL_TMP_PSD_VERMOEGENSBILDUNG,
        TBL_TMP_PSD_PRIV_VERSICHERUNG,
        TBL_TMP_PSD_KURZARBEIT,
        TBL_TMP_PSD_ALTERSTEILZEIT,
        TBL_TMP_PSD_ENTLOHNUNG_FB,
        TBL_TMP_PSD_ENTLOHNUNG_NETTO,
        TBL_TMP_PSD_ENTLOHNUNG_STD_LOHN,
        TBL_TMP_PSD_AZK_SALDOVORTRAEGE,
        TBL_TMP_PSD_AZK_MONATSWERTE,
        TBL_TMP_PSD_BAV_DV,
        TBL_TMP_PSD_BAV_PF,
        TBL_TMP_PSD_BAV_PK,
        TBL_TMP_PSD_BAV_UK,
        TBL_TMP_PSD_BAV_DZ,
        TBL_TMP_PSD_SOZIALVERSICHERUNG,
        TBL_TMP_PSD_LK_STEUER_LST,
        TBL_TMP_PSD_LK_STEUER_BESCHEINIGUNGEN,
        TBL_TMP_PSD_LK_STEUER_PAUSCHAL,
        TBL_TMP_PSD_LK_SOZIALVERS,
        TBL_TMP_PSD_LK_SV_FRW_SV_WERTE,
        TBL_TMP_PSD_LK_SV_PRIV_SV_WERTE,
        TBL_TMP_PSD_LK_ALTERSVORSORGE,
        TBL_TMP_PSD_LK_BRUTTO_NETTO_VWL,
        TBL_TMP_PSD_LK_KUG_WAG,
        TBL_TMP_PSD_STEUER_PAUSCHAL,
        TBL_TMP_PSD_STEUER_NSF,
        TBL_TMP_PSD_MEHRFACHBESCHAEFTIGUNG,
        TBL_TMP_PSD_DARLEHEN,
        TBL_TMP_PSD_LK_SOZIALVERS_VW,
        TBL_TMP_PSD_LK_BAV,
        /// <summary>
        /// Last table entry, value 74. A table added after it moves TBL_TMP_LAST up by one and
        /// keeps all earlier values unchanged.
        /// </summary>
        TBL_TMP_PSD_BAV_VertrUebergreifend,   
        TBL_TMP_LAST
    }
}
