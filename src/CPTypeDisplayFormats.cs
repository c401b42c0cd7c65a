/*
 * Chooses the display formats offered for a CPType value. Default always comes first, and the
 * listed integer, bit-string, time and REAL types also get BIN, BOOL and HEX.
 */
using System.Collections.Generic;
using System.Linq;

namespace ProcDCP
{
    public static class CPTypeDisplayFormats
    {
        public static DisplayFormats[] GetDisplayFormats(this CPType type)
        {
            List<DisplayFormats> result = new List<DisplayFormats>();

            // The cast goes through the implicit conversion from CPType to the enum.
            switch ((CPTypes)type)
            {
                case CPTypes.BOOL:
                case CPTypes.BYTE:
                case CPTypes.USINT:
                case CPTypes.INT:
                case CPTypes.SINT:
                case CPTypes.WORD:
                case CPTypes.UINT:
                case CPTypes.DINT:
                case CPTypes.UDINT:
                case CPTypes.DWORD:
                case CPTypes.TIME:
                case CPTypes.DATE:
                case CPTypes.TIME_OF_DAY:
                case CPTypes.REAL:
                    result.Add(DisplayFormats.BIN);
                    result.Add(DisplayFormats.BOOL);
                    result.Add(DisplayFormats.HEX);
                    break;
            }
            // The insert comes after the switch so that Default sits at index 0. REAL yields
            // Default, BIN, BOOL, HEX, while STRING or LREAL yields only Default.
            result.Insert(0, DisplayFormats.Default);
            return result.ToArray();

        }

    }
}
