/*
 * Gives the state codes explicit values from 1 to 5.
 */
#region

using Torderel.Custom.Pws.LuG2LODAS.Business.Xml;

#endregion

namespace Torderel.Custom.Pws.LuG2LODAS.Business.Enums
{
    public enum MetaDataState
    {
        /// <summary>
        /// Alle relevanten Daten vorhanden, LuG2Lodas-Versionen im Mandant aktuell... zugelassen
        /// </summary>
        Open = 1,

        /// <summary>
        /// Unknown and NotExist share value 2, so they compare equal and cannot be told apart at
        /// run time.
        /// </summary>
        Unknown = 2,

        NotExist = 2,

        InWork = 3,

        Complete = 4,

        OldVersion = 5,

        // the same codes as the status ids of LuG_tbl_STATUS, named as the main form reads them
        Initial = 1,
        OpenWithDataLugVorhanden = 2,
        StatusOpenWithLuGInWork = 3,
        OpenProgressed = 4,
        OpenWithDataLuGVorhanden = 5
    }
}
