/*
 * Value types shared by the variable classes: the display formats a variable can be rendered in,
 * the type names it can carry, the loop modes a task can run in, and TaskData, a serializable
 * record of one task's cycle length, loop mode, start address and data and code sizes.
 */
using System;

namespace ProcDCP
{
    /// <summary>
    /// Variable.DisplayValueAs handles HEX, BIN and BOOL itself; any other member falls through to
    /// rendering by the variable's type name.
    /// </summary>
    public enum DisplayFormats
    {
        Default,
        HEX,
        BIN,
        BOOL,
        STRING,
        REAL,
        DATE,
        TIME,
        TOD,
    }

    public enum CPTypes
    {
        OTHER,
        BOOL,
        BYTE,
        USINT,
        INT,
        SINT,
        WORD,
        UINT,
        DINT,
        DWORD,
        UDINT,
        TIME,
        DATE,
        TIME_OF_DAY,
        DATE_AND_TIME,
        LINT,
        LWORD,
        ULINT,
        REAL,
        LREAL,
        FINT,
        DPPTR,
        STRING,
        WSTRING,
    }

    [Serializable()]
    public struct TaskData
    {
        public uint CycleLength;
        public TaskLoopTypes LoopType;
        public uint StartAddress;
        public uint DataSize;
        public uint CodeSize;
    }

    public enum TaskLoopTypes
    {
        None,
        Cyclic,
        Continous,
        OnDemand
    }
}
