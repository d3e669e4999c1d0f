/*
 * Describes one column: its name, position, size, numeric details, type, nullability, and export
 * and format settings. The constructor sets CsvColSeparator to true and SystemType to string. The
 * other numbers start at zero and the other references at null.
 */
using System;

namespace LugSicherungLib.Helper
{
    public class ColumnDescrBase
    {
        public string ColumnName { get; set; }

        public int ColumnOrdinal { get; set; }

        public int ColumnSize { get; set; }

        public short NumericPrecision { get; set; }

        public short NumericScale { get; set; }

        public Type SystemType { get; set; }

        public bool IsNullable { get; set; }

        public bool IsNumeric { get; set; }

        public bool SuppressColumn { get; set; }

        public bool CsvColSeparator { get; set; }

        public int ExportFixLen { get; set; }

        public int ExportWithPrecedingLength { get; set; }

        public string Format { get; set; }

        public IFormatProvider FormatProvider { get; set; }

        public ColumnDescrBase()
        {
            CsvColSeparator = true;
            SystemType = typeof(string);
        }
    }
}
