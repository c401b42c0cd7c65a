/*
 * Tests ProcessorDCP against two project descriptions. One is the sample.dcp kept beside the
 * tests; the other is an XML text written to a temporary file that covers loop types, cycle units
 * and data-map forms the sample lacks. Each test opens its own instance, then checks tasks, code
 * files, globals and the addresses in the variable tree built from DATA_MAP. Find searches that
 * tree depth first, so it only sees members that the depth given to GetGlobals built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace ProcDCP.Tests
{
    public class ProjectTests
    {
        static readonly string sampleFile = Path.Combine(AppContext.BaseDirectory, "example", "sample.dcp");

        // Tasks of every loop type, and a data map with the forms the sample does not use.
        const string writtenProject = @"<CPDEV><TARGET>
  <TASKS>
    <TASK PName='A' LoopType='0' Cycle='50' CycleUnit='ms' BodyCodeAddres='12345' />
    <TASK PName='B' LoopType='0' Cycle='50' CycleUnit='---' />
    <TASK PName='C' LoopType='1' Cycle='50' />
    <TASK PName='D' LoopType='2' Cycle='50' />
    <TASK PName='E' LoopType='7' Cycle='50' />
  </TASKS>
  <MEMORY_MAP Type='code'><file Size='1'>a.xcp</file></MEMORY_MAP>
  <MEMORY_MAP Type='data'><file Size='2' /></MEMORY_MAP>
  <DATA_MAP>
    <OBJ ObjType='VAR' PName='CUBE' LName='CUBE' PType='?ARRAY?1' TypeStatus='array' ArrayBaseP='$DEFAULT.INT' Addr='0100' AdrType='gdlabel' Size='24'>
      <DIMENSIONS><LEVEL LoBound='1' UpBound='2' /><LEVEL LoBound='0' UpBound='2' /><LEVEL LoBound='0' UpBound='1' /></DIMENSIONS>
    </OBJ>
    <OBJ ObjType='VAR' PName='AXES' LName='AXES' PType='?ARRAY?2' TypeStatus='array' ArrayBaseP='AXIS' Addr='0200' AdrType='gdlabel' Size='20'>
      <DIMENSIONS><LEVEL LoBound='0' UpBound='1' /></DIMENSIONS>
    </OBJ>
    <OBJ ObjType='VAR' PName='BLOCK' LName='BLOCK' PType='BLOCK_T' CAddr='0300' CAdrType='gdlabel' Size='4' VFlags='1000000'>
      <OBJ PName='BLOCK.X' LName='X' PType='$DEFAULT.INT' Addr='0300' AdrType='gdlabel' Size='2' />
      <OBJ PName='BLOCK.?T1' LName='?T1' PType='$DEFAULT.INT' Addr='0302' AdrType='gdlabel' Size='2' />
    </OBJ>
    <TYPE_DESCR PName='AXIS'>
      <OBJ Size='10'><OBJ LName='POS' PType='$DEFAULT.REAL' Size='4' /><OBJ LName='ON' PType='$DEFAULT.BOOL' Size='2' />
        <OBJ LName='V' PType='?ARRAY?3' TypeStatus='array' ArrayBaseP='$DEFAULT.INT' Size='4'><DIMENSIONS><LEVEL LoBound='0' UpBound='1' /></DIMENSIONS></OBJ></OBJ>
    </TYPE_DESCR>
  </DATA_MAP>
</TARGET></CPDEV>";

        /// <summary>
        /// The temporary file is deleted right after CreateInstance and the tests still read from
        /// the instance, so everything needed is read when it is created.
        /// </summary>
        static ProcessorDCP OpenWritten()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, writtenProject);
            ProcessorDCP dcp = ProcessorDCP.CreateInstance(file);
            File.Delete(file);
            return dcp;
        }

        static Variable Find(IEnumerable<Variable> variables, string name)
        {
            foreach (Variable v in variables)
            {
                if (v.Name == name)
                    return v;
                Variable found = v.SubMembers == null ? null : Find(v.SubMembers, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        [Fact]
        public void OpensProjectDescriptionOrGivesNullForMissingFile()
        {
            Assert.Equal(sampleFile, ProcessorDCP.CreateInstance(sampleFile).Filename);
            Assert.Null(ProcessorDCP.CreateInstance(Path.Combine(AppContext.BaseDirectory, "missing.dcp")));
        }

        [Fact]
        public void MapsTasksToTheirCodeFiles()
        {
            ProcessorDCP dcp = ProcessorDCP.CreateInstance(sampleFile);
            string xcp = Path.Combine(AppContext.BaseDirectory, "example", "sample.xcp");

            Assert.Equal(new[] { "MAIN", "BACKGROUND" }, dcp.TaskNames);
            // An empty name and BACKGROUND both map to sample.xcp; an unknown name gives an empty
            // string, not null.
            Assert.Equal(xcp, dcp.GetXCPFromTaskName(""));
            Assert.Equal(xcp, dcp.GetXCPFromTaskName("BACKGROUND"));
            Assert.Equal("", dcp.GetXCPFromTaskName("NOPE"));
            // The reverse lookup ignores the case of the path and returns MAIN, which comes first
            // in TaskNames.
            Assert.Equal("MAIN", dcp.GetTaskNameFromXCP(xcp.ToUpper()));
        }

        [Fact]
        public void ReadsTaskSettings()
        {
            TaskData task = ProcessorDCP.CreateInstance(sampleFile).GetTaskData("MAIN");

            Assert.Equal(TaskLoopTypes.Cyclic, task.LoopType);
            Assert.Equal(2000u, task.CycleLength);
            Assert.Equal(0x10u, task.StartAddress);
            Assert.Equal(16u, task.CodeSize);
            Assert.Equal(32u, task.DataSize);
        }

        [Fact]
        public void TaskLoopTypesAndCycleUnits()
        {
            ProcessorDCP dcp = OpenWritten();

            TaskData ms = dcp.GetTaskData("A");
            Assert.Equal(50u, ms.CycleLength);
            Assert.Equal(0u, ms.StartAddress);
            // A's Cycle of 50 in ms is read as 50, while B's unknown unit '---' gives 0.
            Assert.Equal(0u, dcp.GetTaskData("B").CycleLength);
            // LoopType 1 and 2 map to Continous and OnDemand, and the unknown 7 maps to None.
            Assert.Equal(new[] { TaskLoopTypes.Continous, TaskLoopTypes.OnDemand, TaskLoopTypes.None },
                new[] { "C", "D", "E" }.Select(n => dcp.GetTaskData(n).LoopType));
            // The continuous task C reads 0 in spite of Cycle='50'.
            Assert.Equal(0u, dcp.GetTaskData("C").CycleLength);
        }

        [Fact]
        public void ReadsAddressSize()
        {
            Assert.Equal(16, ProcessorDCP.CreateInstance(sampleFile).AddressSize);
        }

        [Fact]
        public void ListsGlobals()
        {
            ProcessorDCP dcp = ProcessorDCP.CreateInstance(sampleFile);

            // Every globals list starts with an empty entry, and the typed lists keep only the
            // BOOL, REAL or FINT names.
            Assert.Equal(new[] { "", "START", "SPEED", "LEVEL" }, dcp.Globals);
            Assert.Equal(new[] { "", "START" }, dcp.GlobalsBOOL);
            Assert.Equal(new[] { "", "SPEED" }, dcp.GlobalsREAL);
            Assert.Equal(new[] { "", "LEVEL" }, dcp.GlobalsFINT);
            Assert.Equal(3, dcp.CPDevVariables.Count());
            Assert.Equal(new[] { "PUMP" }, dcp.GetVariableNamesOfType("motor"));
        }

        [Fact]
        public void ReadsOneGlobal()
        {
            ProcessorDCP dcp = ProcessorDCP.CreateInstance(sampleFile);

            Assert.Equal(6u, dcp.GetVariableAddress("LEVEL"));
            Variable speed = dcp.GetVariableData("SPEED");
            Assert.Equal(new object[] { "SPEED", 2u, "REAL", 4 }, new object[] { speed.Name, speed.Address, speed.Type, speed.Size });
            // A name gives back the same object on each call, and an unknown name gives null.
            Assert.Same(speed, dcp.GetVariableData("SPEED"));
            Assert.Null(dcp.GetVariableData("NOPE"));
            Assert.Equal("FINT", ProcessorDCP.GetVariableData("LEVEL", dcp.CPDevVariables.First()).Type);
        }

        [Fact]
        public void BuildsVariableTreeFromGlobalTypes()
        {
            var globals = ProcessorDCP.CreateInstance(sampleFile).GetGlobals(1).ToList();

            Assert.Equal(0xCu, Find(globals, "PUMP.RPM").Address);
            Assert.Equal("REAL", Find(globals, "PUMP.RPM").Type);
            Assert.Equal(0x16u, Find(globals, "TABLE[2]").Address);
            Assert.Equal(0x18u, Find(globals, "TABLE[2][1]").Address);
            Variable limit = Find(globals, "LIMIT");
            Assert.True(limit.Constant);
            Assert.Equal("100", limit.DisplayValue);
        }

        [Fact]
        public void BuildsArraysInPlaceAndStructsFromTypeDescr()
        {
            var globals = OpenWritten().GetGlobals(2).ToList();

            // CUBE is INT[1..2][0..2][0..1] at 0x100 with 2-byte elements, so one step of the
            // first index is 3*2*2 = 12 bytes: CUBE[2] = 0x100 + 12 = 0x10C, and CUBE[2][2][1]
            // adds 2*4 + 1*2 = 10, giving 0x116.
            Assert.Equal(0x10Cu, Find(globals, "CUBE[2]").Address);
            Assert.Equal(0x116u, Find(globals, "CUBE[2][2][1]").Address);
            // AXIS is 10 bytes: POS (REAL, 4), ON (BOOL, 2), then V (INT[0..1]). Its members carry
            // no Addr, and the expected offsets are running sums of their sizes. So AXES[1] starts
            // at 0x20A, ON is at 0x20A + 4 = 0x20E, V is at 0x210 and V[1] is at 0x212.
            Assert.Equal(0x20Eu, Find(globals, "AXES[1].ON").Address);
            Assert.Equal(0x212u, Find(globals, "AXES[1].V[1]").Address);
        }

        [Fact]
        public void AddAttributeReplacesOnlyTheNamedAttribute()
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml("<OBJ Addr='0010' PName='X' />");

            // The first argument is the attribute name and the second its value, so PName becomes
            // the text Addr while Addr keeps 0010.
            doc.DocumentElement.AddAttribute("PName", "Addr");

            Assert.Equal("0010", doc.DocumentElement.GetAttribute("Addr"));
            Assert.Equal("Addr", doc.DocumentElement.GetAttribute("PName"));
        }

        [Fact]
        public void HiddenTemporariesAndDepthLimit()
        {
            ProcessorDCP dcp = OpenWritten();
            Variable block = dcp.GetVariable((System.Xml.XmlElement)Find(dcp.GetGlobals(0), "BLOCK").DcpElement, 1, false);

            Assert.True(block.Hidden);
            // BLOCK has no Addr, only CAddr='0300', and its address is still 0x300; with false,
            // the ?T1 temporary is left out of its members.
            Assert.Equal(0x300u, block.Address);
            Assert.Equal(new[] { "BLOCK.X" }, block.SubMembers.Select(m => m.Name));
            // Depth 0 builds no members, yet GetMembers by name with depth 0 returns both, the
            // temporary included.
            Assert.Null(Find(dcp.GetGlobals(0), "BLOCK").SubMembers);
            Assert.Equal(2, dcp.GetMembers("BLOCK", 0).Count());
        }

        [Fact]
        public void NamesSiblingFilesAndProject()
        {
            ProcessorDCP dcp = ProcessorDCP.CreateInstance(sampleFile);

            // Both sibling files have the folder and base name of the .dcp and differ only in
            // extension.
            Assert.Equal(Path.ChangeExtension(sampleFile, "cpcfg"), dcp.GetCPCfgFileName());
            Assert.Equal(Path.ChangeExtension(sampleFile, "xml"), dcp.GetCPDevProjectFileName());
            Assert.Equal("Sample", dcp.CPDevProjectName);
        }
    }
}
