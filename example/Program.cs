/*
 * Loads the project description file named by the first argument and prints its project, its tasks
 * and its global variables. Each later argument is read as NAME=TEXT: TEXT is written into the
 * matching global, which is then printed in every display format its type offers. The globals are
 * first collected into a VariableBindingList so these assignments can find them by name.
 */
using System;
using ProcDCP;

namespace ProcDCP.Example
{
    /// <summary>
    /// Prints what the library reads from a project description file, and sets the values given
    /// as NAME=TEXT.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // CreateInstance gives null when the file doesn't exist, so a missing argument and a
            // missing file both end here with exit code 1.
            ProcessorDCP dcp = args.Length > 0 ? ProcessorDCP.CreateInstance(args[0]) : null;
            if (dcp == null)
            {
                Console.WriteLine("No project description file: {0}", args.Length > 0 ? args[0] : "(none given)");
                return 1;
            }

            Console.WriteLine("Project: {0}", dcp.CPDevProjectName);
            Console.WriteLine("Configuration file: {0}", dcp.GetCPCfgFileName());
            Console.WriteLine("Address size: {0}", dcp.AddressSize);

            foreach (string taskName in dcp.TaskNames)
            {
                string xcp = dcp.GetXCPFromTaskName(taskName);
                TaskData task = dcp.GetTaskData(taskName);
                // CalculateCRC returns 0 for a code file that is missing, so a task whose file is
                // gone still prints a line.
                Console.WriteLine("Task {0}: {1}, cycle {2} ms, start 0x{3:X4}, code {4} bytes, data {5} bytes, code file {6}, CRC 0x{7:X4}",
                    taskName, task.LoopType, task.CycleLength, task.StartAddress, task.CodeSize, task.DataSize, xcp, CRCUtils.CalculateCRC(xcp));
            }

            VariableBindingList watch = new VariableBindingList();
            // With depth 0 no SubMembers are built; depth 1 gives the member tree that
            // PrintVariable walks.
            foreach (Variable variable in dcp.GetGlobals(1))
            {
                watch.Add(variable);
                PrintVariable(variable, "");
            }

            for (int i = 1; i < args.Length; i++)
            {
                // The limit of 2 keeps any further '=' in the value, so A=B=C assigns the text B=C
                // to A; an argument without '=' gives one part and assigns empty text.
                string[] assignment = args[i].Split('=', 2);
                // True makes the name match ignore case, as the tests show with var2 finding
                // PROG.Var2.
                Variable variable = watch.FindByName(assignment[0], true);
                if (variable == null)
                {
                    Console.WriteLine("{0}: not found", assignment[0]);
                    continue;
                }

                variable.DisplayValue = assignment.Length > 1 ? assignment[1] : String.Empty;
                foreach (DisplayFormats format in new CPType(variable.Type).GetDisplayFormats())
                {
                    Console.WriteLine("{0} as {1}: {2}", variable.Name, format, variable.DisplayValueAs(format));
                }
            }
            return 0;
        }

        static void PrintVariable(Variable variable, string indent)
        {
            Console.WriteLine("{0}{1} : {2} @ 0x{3:X4} = {4}", indent, variable.Name, variable.DisplayType, variable.Address, variable.DisplayValue);
            // Leaves have null SubMembers, which ends the recursion; each deeper level adds four
            // spaces of indent.
            if (variable.SubMembers != null)
            {
                foreach (Variable member in variable.SubMembers)
                {
                    PrintVariable(member, indent + "    ");
                }
            }
        }
    }
}
