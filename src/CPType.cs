/*
 * Wraps a CPTypes enum value for PLC-style type names. Parse removes any "$DEFAULT." text and maps
 * the name to an enum value, ToString maps it back, and SizeOf gives a byte size for each type. An
 * implicit conversion lets a CPType be used wherever a CPTypes is expected, which the
 * display-format extension and the string constructor both rely on. Unrecognised names, including
 * null or empty input, become OTHER, whose size is 0.
 */
using System;

namespace ProcDCP
{
    public class CPType 
    {
        /// <summary>
        /// The only state; a constructor sets it and nothing changes it afterwards.
        /// </summary>
        CPTypes eType;

        public
        static implicit operator 
        CPTypes(CPType t)
        {
            return t.eType;
        }

        /// <summary>
        /// Compares the wrapped enum values, so two separate instances for the same type are equal
        /// here; both operands must be non-null because the field of each is read.
        /// </summary>
        public static bool operator !=(CPType t1, CPType t2)
        {
            return t1.eType != t2.eType;
        }

        public static bool operator ==(CPType t1, CPType t2)
        {
            return t1.eType == t2.eType;
        }

        public static CPType Parse(string s)
        {
            if (String.IsNullOrEmpty(s))
                return new CPType(CPTypes.OTHER);

            CPTypes ct;
            // Every "$DEFAULT." occurrence is removed, so "$DEFAULT.INT" parses as INT; matching
            // is case-sensitive, so "int" becomes OTHER.
            switch (s.Replace("$DEFAULT.", ""))
            {
                case "BOOL": ct = CPTypes.BOOL; break;
                case "BYTE": ct = CPTypes.BYTE; break;
                case "USINT": ct = CPTypes.USINT; break;
                case "INT": ct = CPTypes.INT; break;
                case "SINT": ct = CPTypes.SINT; break;
                case "WORD": ct = CPTypes.WORD; break;
                case "UINT": ct = CPTypes.UINT; break;
                case "REAL": ct = CPTypes.REAL; break;
                case "LREAL": ct = CPTypes.LREAL; break;
                case "DINT": ct = CPTypes.DINT; break;
                case "DWORD": ct = CPTypes.DWORD; break;
                case "UDINT": ct = CPTypes.UDINT; break;
                case "TIME": ct = CPTypes.TIME; break;
                case "DATE": ct = CPTypes.DATE; break;
                case "TIME_OF_DAY": ct = CPTypes.TIME_OF_DAY; break;
                case "DATE_AND_TIME": ct = CPTypes.DATE_AND_TIME; break;
                case "LWORD": ct = CPTypes.LWORD; break;
                case "ULINT": ct = CPTypes.ULINT; break;
                case "LINT": ct = CPTypes.LINT; break;
                case "FINT": ct = CPTypes.FINT; break;
                // The dollar sign is part of the matched name, and ToString returns "$DPPTR"
                // again, so this type survives a round trip through ToString and Parse.
                case "$DPPTR": ct = CPTypes.DPPTR; break;
                case "STRING": ct = CPTypes.STRING; break;
                case "WSTRING": ct = CPTypes.WSTRING; break;
                default: ct = CPTypes.OTHER; break;
            }
            return new CPType(ct);
        }

        public override string ToString()
        {
            switch (eType)
            {

                case CPTypes.BOOL: return "BOOL";
                case CPTypes.BYTE: return "BYTE";
                case CPTypes.USINT: return "USINT";
                case CPTypes.INT: return "INT";
                case CPTypes.SINT: return "SINT";
                case CPTypes.WORD: return "WORD";
                case CPTypes.UINT: return "UINT";
                case CPTypes.REAL: return "REAL";
                case CPTypes.LREAL: return "LREAL";
                case CPTypes.DINT: return "DINT";
                case CPTypes.UDINT: return "UDINT";
                case CPTypes.DWORD: return "DWORD";
                case CPTypes.TIME: return "TIME";
                case CPTypes.DATE: return "DATE";
                case CPTypes.TIME_OF_DAY: return "TIME_OF_DAY";
                case CPTypes.DATE_AND_TIME: return "DATE_AND_TIME";
                case CPTypes.ULINT: return "ULINT";
                case CPTypes.LWORD: return "LWORD";
                case CPTypes.LINT: return "LINT";
                case CPTypes.FINT: return "FINT";
                case CPTypes.DPPTR: return "$DPPTR";
                case CPTypes.STRING: return "STRING";
                case CPTypes.WSTRING: return "WSTRING";
                // OTHER and any unlisted value both print as "OTHER", and GetTypeSize in
                // ProcessorDCP tests for this text to decide whether to look up a custom type
                // size.
                default: return "OTHER";
            }

        }

        public CPType()
        {
            eType = CPTypes.OTHER;
        }

        public CPType(string Value)
        {
            // Parse returns a CPType, and the implicit operator turns it into the enum stored
            // here.
            eType = CPType.Parse(Value);
        }

        public CPType(CPTypes nType)
        {
            eType = nType;
        }
        /// <summary>
        /// Equals and GetHashCode keep reference identity, unlike == and != which compare the enum,
        /// so two instances for the same type are == but not Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Returns the size in bytes. STRING and WSTRING report 4, while DPPTR and OTHER fall to
        /// the default of 0; for example a parsed "LREAL" gives 8 and "$DPPTR" gives 0.
        /// </summary>
        public int SizeOf()
        {
            switch (eType)
            {
                case CPTypes.BOOL:
                    return 1;
                case CPTypes.BYTE:
                    return 1;
                case CPTypes.USINT:
                    return 1;
                case CPTypes.INT:
                    return 2;
                case CPTypes.SINT:
                    return 1;
                case CPTypes.WORD:
                    return 2;
                case CPTypes.UINT:
                    return 2;
                case CPTypes.REAL:
                    return 4;
                case CPTypes.LREAL:
                    return 8;
                case CPTypes.DINT:
                    return 4;
                case CPTypes.UDINT:
                    return 4;
                case CPTypes.DWORD:
                    return 4;
                case CPTypes.TIME:
                    return 4;
                case CPTypes.DATE:
                    return 4;
                case CPTypes.TIME_OF_DAY:
                    return 4;
                case CPTypes.DATE_AND_TIME:
                    return 8;
                case CPTypes.ULINT:
                    return 8;
                case CPTypes.LWORD:
                    return 8;
                case CPTypes.LINT:
                    return 8;
                case CPTypes.FINT:
                    return 4;
                case CPTypes.STRING:
                    return 4;
                case CPTypes.WSTRING:
                    return 4;
                default:
                    return 0;
            }
        }

        public bool IsBOOL { get { return eType == CPTypes.BOOL; } }
    }
}
