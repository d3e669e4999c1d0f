/*
 * Describes one field of a data centre order, and RzOrder uses each part for a different job. Code
 * goes into the DALM query command, and Kzf or Name becomes the response table's column name.
 * ClrType sets that column's type, and a non-null DecimalPlace feeds the decimal place map.
 */
using System;
using De.Torderel.CPWS.Framework.RZ.Enums;

namespace De.Torderel.CPWS.Framework.RZ
{
    public class RzField
    {
        private RzFieldTypeEnum _rzFieldType;
        private Type _clrType;
        private string _name;
        private int _length;
        private string _kzf;
        private string _code;
        /// <summary>
        /// Null means no decimal places were given, so RzOrder.GetFieldNameToDecimalPlace leaves
        /// the field out.
        /// </summary>
        private int? _decimalPlace;

        public RzFieldTypeEnum RzFieldType
        {
            get { return _rzFieldType; }
            set { _rzFieldType = value; }
        }

        public Type ClrType
        {
            get { return _clrType; }
            set { _clrType = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public int Length
        {
            get { return _length; }
            set { _length = value; }
        }

        public string Kzf
        {
            get { return _kzf; }
            set { _kzf = value; }
        }

        public string Code
        {
            get { return _code; }
            set { _code = value; }
        }

        public int? DecimalPlace
        {
            get { return _decimalPlace; }
            set { _decimalPlace = value; }
        }

    }




} // end namespace
