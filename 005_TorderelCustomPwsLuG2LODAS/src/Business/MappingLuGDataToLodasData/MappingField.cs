/*
 * Holds one row of LuG_tbl_Mapping: how a source field maps to a target column, its type code, its
 * digit limits and its conversion-problem mode.
 */
namespace Torderel.Custom.Pws.LuG2LODAS.Business.MappingLuGDataToLodasData
{
    public class MappingField
    {
        public int Id { get; set; }
        public string TblName { get; set; }
        public string FieldNameFS { get; set; }
        public string FieldKrzNameLS { get; set; }
        public string FieldLngNameLS { get; set; }
        public int FieldDeId { get; set; }
        public bool WerteBereich { get; set; }
        public int UmsTyp { get; set; }
        public string TypName { get; set; }
        public int Stellen { get; set; }
        public int NKStellen { get; set; }
        public int ConvertProblem { get; set; }

        /// <summary>
        /// Defaults stand in for null rule columns: empty strings and zeros, so UmsTyp 0 gives a
        /// String column and ConvertProblem 0 skips the digit check.
        /// </summary>
        public MappingField()
        {
            Id = 0;
            TblName = "";
            FieldNameFS = "";
            FieldKrzNameLS = "";
            FieldLngNameLS = "";
            FieldDeId = 0;
            WerteBereich = false;
            UmsTyp = 0;
            TypName = "";
            Stellen = 0;
            NKStellen = 0;
            ConvertProblem = 0;
        }
    }
}
