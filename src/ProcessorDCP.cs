/*
 * Reads a DCP XML document and answers queries about its target: task names and timing, memory map
 * file names and sizes, global variable addresses, and variable trees with their members. Every
 * XPath starts from the root name held in ConfigManager.ROM, which CreateInstance initialises
 * before it loads the file. GetVariable is the core builder: it reads one OBJ element, resolves
 * its address and type, and recurses through MakeArrayLevel, MakeSubMembers and child OBJ elements
 * until the requested depth is used up. MakeSubMembers writes PName, Addr and AdrType attributes
 * into the loaded document so that the recursive call can read them.
 */
using CPDev.ConfigManager;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace ProcDCP
{
    public class ProcessorDCP
    {
        /// <summary>
        /// Path of the loaded DCP file; the sibling .cpcfg and .xml names and the code file path
        /// are built from its directory.
        /// </summary>
        string fileDCP;
        XmlDocument docDCP;

        /// <summary>
        /// Returns null rather than throwing when the file does not exist, but XmlDocument.Load
        /// still throws on malformed XML. The config manager is initialised first because the XPath
        /// root constant used by every query comes from it.
        /// </summary>
        public static ProcessorDCP CreateInstance(string fileDCP)
        {
            CPDev.ConfigManager.ConfigManager.ROM.InitializeConfigManager();

            if (File.Exists(fileDCP))
            {
                ProcessorDCP ret = new ProcessorDCP();
                ret.fileDCP = fileDCP;
                ret.docDCP = new XmlDocument();
                ret.docDCP.Load(fileDCP);

                return ret;
            }

            return null;
        }

        public string Filename { get { return fileDCP; } }

        public List<string> TaskNames
        {
            get
            {
                // Lists the PName of each TASK under TARGET/TASKS in document order; a missing
                // attribute gives an empty string.
                XmlNodeList nl = docDCP.SelectNodes($"{CPDev.ConfigManager.ConfigManager.ROM.gCPDevRootConst}/TARGET/TASKS/TASK");
                List<string> names = new List<string>();
                foreach (XmlElement xi in nl)
                {
                    names.Add(xi.GetAttribute("PName"));
                }
                return names;
            }
        }

        public int AddressSize
        {
            get
            {
                try
                {
                    XmlElement xu = docDCP.SelectSingleNode($"{CPDev.ConfigManager.ConfigManager.ROM.gCPDevRootConst}/TARGET") as XmlElement;
                    // The attribute is multiplied by 4, so AddressSize="4" yields 16. Any failure,
                    // such as a missing TARGET element or a non-numeric attribute, falls back to
                    // 16.
                    return 4 * Int32.Parse(xu.GetAttribute("AddressSize"));
                }
                catch
                {
                    return 16;
                }
            }
        }

        public string GetXCPFromTaskName(string taskName)
        {
            XmlNodeList nl = docDCP.SelectNodes($"{CPDev.ConfigManager.ConfigManager.ROM.gCPDevRootConst}/TARGET/TASKS/TASK");
            XmlElement xTask = null;

            // A null or empty name selects the first task, and an empty string is returned when
            // there are no tasks.
            if (String.IsNullOrEmpty(taskName))
            {
                if (TaskNames.Count > 0)
                    taskName = TaskNames[0];
                else
                    return String.Empty;
            }

            // The loop has no break, so when several tasks share a PName the last one is used.
            foreach (XmlElement xi in nl)
            {
                if (xi.GetAttribute("PName") == taskName)
                    xTask = xi;
            }
            if (xTask == null)
                return String.Empty;
            // From TASK, ../.. is TARGET, so this takes the file under the target's code
            // MEMORY_MAP; its text is resolved against the DCP file's directory.
            XmlElement xfile = xTask.SelectSingleNode("../../MEMORY_MAP[@Type='code']/file") as XmlElement;
            return Path.Combine(Path.GetDirectoryName(fileDCP), xfile.InnerText);
        }

        public string GetTaskNameFromXCP(string xcp)
        {
            // Only the file name part is compared, case-insensitively through ToUpper, so a full
            // path or a different letter case still matches.
            string file = Path.GetFileName(xcp);
            XmlElement x = null;
            XmlNodeList nl = docDCP.SelectNodes($"{CPDev.ConfigManager.ConfigManager.ROM.gCPDevRootConst}/TARGET/MEMORY_MAP[@Type='code']/file");
            foreach (XmlElement xi in nl)
            {
                if (xi.InnerText.ToUpper() == file.ToUpper())
                    x = xi;
            }
            // From file, ../.. is TARGET, and the PName of the first TASK under it is returned; x
            // is dereferenced directly, so a matching file must exist.
            XmlElement xTask = x.SelectSingleNode("../../TASKS/TASK") as XmlElement;
            return xTask.GetAttribute("PName");
        }
        /// <summary>
        /// Returns the LName of each global whose Type equals the argument exactly. The list starts
        /// with an empty entry, so it holds one more item than there are matches.
        /// </summary>
        List<string> GetVariableList(string type)
        {
            List<XmlElement> dat = new List<XmlElement>();

            foreach (XmlElement xvd in CPDevVariables)
            {
                if (xvd.GetAttribute("Type") == type)
                    dat.Add(xvd);
            }

            List<string> result = new List<string>();
            result.Add("");

            foreach (XmlElement xitem in dat)
            {
                result.Add(xitem.GetAttribute("LName"));
            }

            return result;
        }
        /// <summary>
        /// Works like the typed overload without the filter: an empty entry followed by the LName
        /// of every GLOBAL/VAR.
        /// </summary>
        List<string> GetVariableList()
        {
            List<XmlElement> dat = new List<XmlElement>();

            foreach (XmlElement xvd in CPDevVariables)
            {
                dat.Add(xvd);
            }

            List<string> result = new List<string>();
            result.Add("");

            foreach (XmlElement xitem in dat)
            {
                result.Add(xitem.GetAttribute("LName"));
            }

            return result;
        }


        public List<string> Globals
        {
            get
            {
                return GetVariableList();
            }
        }

        public List<string> GlobalsBOOL
        {
            get
            {
                return GetVariableList("BOOL");
            }
        }

        public List<string> GlobalsREAL
        {
            get
            {
                return GetVariableList("REAL");
            }
        }

        public List<string> GlobalsFINT
        {
            get
            {
                return GetVariableList("FINT");
            }
        }

        /// <summary>
        /// A lazy iterator: the XPath runs again each time the sequence is enumerated, and nothing
        /// is yielded when no document is loaded.
        /// </summary>
        public IEnumerable<XmlElement> CPDevVariables
        {
            get
            {
                if (docDCP != null)
                {

                    XmlNodeList nl = docDCP.SelectNodes($"{CPDev.ConfigManager.ConfigManager.ROM.gCPDevRootConst}/TARGET/GLOBAL/VAR");

                    foreach (XmlElement xi in nl)
                    {
                        yield return xi;
                    }
                }

            }
        }

        /// <summary>
        /// The last VAR whose LName matches is used. Addr is hexadecimal, so "1A" gives 26. A name
        /// that does not exist leaves xvdf null, so the name must be present.
        /// </summary>
        public uint GetVariableAddress(string name)
        {
            XmlElement xvdf = null;
            foreach (XmlElement xvd in CPDevVariables)
            {
                if (xvd.GetAttribute("LName") == name)
                    xvdf = xvd;
            }
            return UInt32.Parse(xvdf.GetAttribute("Addr"), System.Globalization.NumberStyles.HexNumber);
        }

        public TaskData GetTaskData(string taskName)
        {
            TaskData task = new TaskData();

            // These defaults are replaced once the task is found, because Cycle is parsed
            // unconditionally below.
            task.CycleLength = 100;
            task.LoopType = TaskLoopTypes.None;
            task.StartAddress = 0;
            task.CycleLength = 200;

            XmlElement xTask = null;

            XmlNodeList nl = docDCP.SelectNodes($"{CPDev.ConfigManager.ConfigManager.ROM.gCPDevRootConst}/TARGET/TASKS/TASK");
            foreach (XmlElement xi in nl)
            {
                if (xi.GetAttribute("PName") == taskName)
                    xTask = xi;
            }

            // Cycle is read as a decimal number before the loop type decides its unit or sets it
            // to zero.
            task.CycleLength = UInt32.Parse(xTask.GetAttribute("Cycle"));
            int loop = Int32.Parse(xTask.GetAttribute("LoopType"));
            switch (loop)
            {
                case 0:
                    task.LoopType = TaskLoopTypes.Cyclic;
                    // For cyclic tasks the unit scales the value to milliseconds: Cycle="2" with
                    // unit "s" becomes 2000, "ms" keeps the value, "---" sets it to 0, and any
                    // other unit leaves it unchanged.
                    switch (xTask.GetAttribute("CycleUnit"))
                    {
                        case "ms":
                            break;
                        case "s":
                            task.CycleLength = task.CycleLength * 1000;
                            break;
                        case "---":
                            task.CycleLength = 0;
                            break;
                    }
                    break;
                case 1:
                    // Every non-cyclic loop type, including unknown codes, reports a cycle length
                    // of 0.
                    task.LoopType = TaskLoopTypes.Continous;
                    task.CycleLength = 0;
                    break;
                case 2:
                    task.LoopType = TaskLoopTypes.OnDemand;
                    task.CycleLength = 0;
                    break;

                default:
                    task.LoopType = TaskLoopTypes.None;
                    task.CycleLength = 0;
                    break;
            }

            try
            {
                // The attribute name BodyCodeAddres is used exactly as written. It is parsed as
                // hex into 16 bits, so a missing value, non-hex text or a value above FFFF falls
                // back to 0.
                task.StartAddress = UInt16.Parse(xTask.GetAttribute("BodyCodeAddres"), System.Globalization.NumberStyles.HexNumber);
            }
            catch
            {
                task.StartAddress = 0;
            }

            // Both sizes come from the Size attributes of the target's code and data MEMORY_MAP
            // files and are parsed as decimal.
            XmlElement xCodeFile = xTask.SelectSingleNode("../../MEMORY_MAP[@Type='code']/file") as XmlElement;
            task.CodeSize = UInt32.Parse(xCodeFile.GetAttribute("Size"));
            XmlElement xDataFile = xTask.SelectSingleNode("../../MEMORY_MAP[@Type='data']/file") as XmlElement;
            task.DataSize = UInt32.Parse(xDataFile.GetAttribute("Size"));

            return task;
        }

        /// <summary>
        /// A cache keyed by the exact name passed to GetVariableData. It also stores null for names
        /// that were not found, so a miss is not searched again, and nothing clears it.
        /// </summary>
        Dictionary<string, Variable> loadedVariables = new Dictionary<string, Variable>();

        public Variable GetVariableData(string variableName)
        {
            if (loadedVariables.ContainsKey(variableName))
                return loadedVariables[variableName];


            Variable variable = new Variable();
            XmlElement xx = null;
            XmlNodeList nl = docDCP.SelectNodes($"{CPDev.ConfigManager.ConfigManager.ROM.gCPDevRootConst}/TARGET/GLOBAL/VAR");
            // Each VAR is checked on LName and then on PName, and the first hit ends the search,
            // so either name finds the variable; the two names get separate cache entries.
            foreach (XmlElement xi in nl)
            {
                if (xi.GetAttribute("LName") == variableName)
                {
                    xx = xi;
                    break;
                }
                if (xi.GetAttribute("PName") == variableName)
                {
                    xx = xi;
                    break;
                }
            }
            if (xx != null)
            {
                // Name is always set to the PName, even when the lookup matched on LName.
                variable.Name = xx.GetAttribute("PName");
                variable.Address = UInt32.Parse(xx.GetAttribute("Addr"), System.Globalization.NumberStyles.HexNumber);
                variable.Type = xx.GetAttribute("Type");
                variable.Size = Int32.Parse(xx.GetAttribute("Size"));
                variable.DcpElement = xx;

                this.loadedVariables.Add(variableName, variable);

                return variable;
            }
            else
            {
                this.loadedVariables.Add(variableName, null);
                return null;
            }
        }

        /// <summary>
        /// An uncached variant that searches the document owning xDCP. It matches only on LName,
        /// keeps the last match, and names the result with the requested name rather than the
        /// PName. The variable must exist.
        /// </summary>
        public static Variable GetVariableData(string variableName, XmlElement xDCP)
        {
            Variable variable = new Variable();
            XmlElement xx = null;
            XmlNodeList nl = xDCP.OwnerDocument.SelectNodes($"{CPDev.ConfigManager.ConfigManager.ROM.gCPDevRootConst}/TARGET/GLOBAL/VAR");
            foreach (XmlElement xi in nl)
            {
                if (xi.GetAttribute("LName") == variableName)
                {
                    xx = xi;
                }
            }
            variable.Name = variableName;
            variable.Address = UInt32.Parse(xx.GetAttribute("Addr"), System.Globalization.NumberStyles.HexNumber);
            variable.Type = xx.GetAttribute("Type");
            variable.Size = Int32.Parse(xx.GetAttribute("Size"));
            return variable;
        }


        public string GetCPCfgFileName()
        {
            // Both helpers keep the DCP file's folder and base name and change only the extension,
            // so "proj.dcp" maps to "proj.cpcfg" and to "proj.xml".
            string path = Path.GetDirectoryName(this.Filename);
            return Path.Combine(path, Path.ChangeExtension(Path.GetFileName(this.Filename), "cpcfg"));
        }

        public string GetCPDevProjectFileName()
        {
            string path = Path.GetDirectoryName(this.Filename);
            return Path.Combine(path, Path.ChangeExtension(Path.GetFileName(this.Filename), "xml"));
        }




        public string CPDevProjectName
        {
            get
            {
                try
                {
                    XmlDocument xProj = new XmlDocument();
                    // The project file is loaded again on every get; any load or lookup failure
                    // returns an empty string.
                    xProj.Load(this.GetCPDevProjectFileName());

                    XmlElement xe = xProj.SelectSingleNode($"{CPDev.ConfigManager.ConfigManager.ROM.gCPDevRootConst}/PROJECT") as XmlElement;
                    return xe.GetAttribute("name");
                }
                catch
                {
                    return String.Empty;
                }
            }
        }

        public IEnumerable<Variable> GetMembers(string name, int downToLevel)
        {
            List<Variable> variables = new List<Variable>();

            // Uses the first OBJ with this PName at any depth under DATA_MAP and builds only its
            // direct OBJ children. The name goes into a quoted XPath literal as it is, so it must
            // not contain an apostrophe. An unknown name gives an empty list.
            XmlNode xMember = docDCP.SelectSingleNode($"{CPDev.ConfigManager.ConfigManager.ROM.gCPDevRootConst}/TARGET/DATA_MAP//OBJ[@PName='{name}']");
            if (xMember != null)
            {
                foreach (XmlElement xv in xMember.SelectNodes("OBJ"))
                {
                    variables.Add(GetVariable(xv, downToLevel));
                }
            }

            return variables;
        }

        public IEnumerable<Variable> GetGlobals(int downToLevel)
        {
            List<Variable> variables = new List<Variable>();

            // Takes only direct children of DATA_MAP, whereas GetMembers and
            // GetVariableNamesOfType search at any depth.
            XmlNodeList nlVars = docDCP.SelectNodes($"{CPDev.ConfigManager.ConfigManager.ROM.gCPDevRootConst}/TARGET/DATA_MAP/OBJ[@ObjType='VAR']");
            if (nlVars != null)
            {
                foreach (XmlElement xv in nlVars)
                {
                    variables.Add(GetVariable(xv, downToLevel));
                }
            }

            return variables;
        }

        public IEnumerable<string> GetVariableNamesOfType(string type)
        {
            List<string> variables = new List<string>();

            // translate uppercases the attribute's ASCII letters and the argument is uppercased
            // too, so "real" matches PType "Real"; the // axis also includes nested VAR objects.
            XmlNodeList nlVars = docDCP.SelectNodes($"{CPDev.ConfigManager.ConfigManager.ROM.gCPDevRootConst}/TARGET/DATA_MAP//OBJ[translate(@PType, 'abcdefghijklmnopqrstuvwxyz', 'ABCDEFGHIJKLMNOPQRSTUVWXYZ')='{type.ToUpper()}' and @ObjType='VAR']");
            if (nlVars != null)
            {
                foreach (XmlElement xitem in nlVars)
                {
                    variables.Add(xitem.GetAttribute("PName"));
                }
            }

            return variables;
        }

        List<XmlNode> customTypes = new List<XmlNode>();

        /// <summary>
        /// downToLevel counts how many levels of members are built. Each call decrements it once
        /// and adds members while it stays at 0 or above. With the default of 1, the variable and
        /// its direct members are built, and those members, called with 0, get none. When
        /// includeTemp is false, a variable whose LName starts with "?" returns null.
        /// </summary>
        public Variable GetVariable(XmlElement variableX, int downToLevel = 1, bool includeTemp = true)
        {
            Variable ret;

            string typeStatus = variableX.GetAttribute("TypeStatus");

            bool isArray = false;
            // An element counts as an array when its TypeStatus is "array" or its PType contains
            // "?ARRAY?". Only then is a VariableArray created, and the array branches below cast
            // to that type.
            if (!String.IsNullOrEmpty(typeStatus) && typeStatus.Equals("array"))
                isArray = true;
            else
            {
                string ptype = variableX.GetAttribute("PType");
                if (!string.IsNullOrEmpty(ptype) && ptype.Contains("?ARRAY?"))
                    isArray = true;
            }

            if (isArray)
            {
                ret = new VariableArray();
            }
            else
            {
                ret = new Variable();
            }

            ret.Name = variableX.GetAttribute("PName");
            ret.DisplayName = variableX.GetAttribute("LName");
            if (!includeTemp && ret.DisplayName.StartsWith("?"))
                return null;

            string caddr = variableX.GetAttribute("CAddr");
            // A gdlabel CAddr takes priority over Addr, and a CAddr of "#null" leaves the address
            // unset. Otherwise a gdlabel Addr is used, and an Addr of "#null" marks a constant
            // whose value comes from ConstValue.
            if (caddr != null && variableX.GetAttribute("CAdrType") == "gdlabel")
            {
                if (!caddr.Equals("#null"))
                    ret.Address = UInt32.Parse(caddr, System.Globalization.NumberStyles.HexNumber);
            }
            else
            {
                string addr = variableX.GetAttribute("Addr");
                if (addr != null && variableX.GetAttribute("AdrType") == "gdlabel")
                {
                    ret.Address = UInt32.Parse(addr, System.Globalization.NumberStyles.HexNumber);
                }
                else
                {
                    if (addr.Equals("#null"))
                    {
                        ret.Value = variableX.GetAttribute("ConstValue", "");
                        ret.Constant = true;


                    }
                }
            }

            ret.Type = variableX.GetAttribute("PType");

            if (!String.IsNullOrEmpty(typeStatus))
                ret.TypeStatus = typeStatus;
            ret.Size = Int32.Parse(variableX.GetAttribute("Size"));
            ret.DcpElement = variableX;
            // The decrement happens before the type is expanded, so array elements and struct
            // fields built below receive the reduced depth.
            downToLevel--;

            if (!String.IsNullOrEmpty(ret.Type))
            {
                // Types that start with "$" are not expanded, unless the type itself starts with
                // "?".
                if (ret.Type.StartsWith("?") || (!variableX.Attributes["PType"].Value.StartsWith("$")))
                {
                    if (downToLevel >= 0)
                    {
                        // A named TYPE under TARGET/GLOBAL describes either an array, whose base
                        // type, element size and bounds come from it, or a struct, whose fields
                        // MakeSubMembers builds. Any other Status value adds nothing here.
                        XmlNode xCustomType = variableX.OwnerDocument.SelectSingleNode($"{CPDev.ConfigManager.ConfigManager.ROM.gCPDevRootConst}/TARGET/GLOBAL/TYPE[@PName='{ret.Type}']");
                        if (xCustomType != null)
                        {
                            XmlNode attr = xCustomType.Attributes["Status"];
                            if (attr != null)
                            {
                                switch (attr.Value)
                                {
                                    case "array":
                                        // The cast yields null unless the element was detected as
                                        // an array above, so a TYPE with Status "array" is
                                        // expected only for array variables.
                                        VariableArray var = ret as VariableArray;
                                        var.BaseType = xCustomType.Attributes["PTypeOf"].Value;
                                        var.ElementSize = GetTypeSize(var.BaseType);
                                        foreach (XmlNode xdim in xCustomType.SelectNodes("DIMENSIONS/LEVEL"))
                                        {
                                            int lo = Int32.Parse(xdim.Attributes["LoBound"].Value);
                                            int hi = Int32.Parse(xdim.Attributes["UpBound"].Value);

                                            ArrayDimensions dim = new ArrayDimensions { LoBound = lo, UpBound = hi };
                                            var.Dimensions.Add(dim);
                                        }
                                        MakeArrayLevel(var, downToLevel);
                                        break;

                                    case "struct type":
                                        MakeSubMembers(ret, downToLevel);
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // Without a named TYPE, an array carries its base type in ArrayBaseP
                            // and its bounds in its own DIMENSIONS/LEVEL children.
                            if (isArray)
                            {
                                VariableArray var = ret as VariableArray;
                                var.BaseType = variableX.Attributes["ArrayBaseP"].Value;
                                var.ElementSize = GetTypeSize(var.BaseType);
                                XmlNodeList dims = variableX.SelectNodes("DIMENSIONS/LEVEL");

                                foreach (XmlNode xdim in dims)
                                {
                                    int lo = Int32.Parse(xdim.Attributes["LoBound"].Value);
                                    int hi = Int32.Parse(xdim.Attributes["UpBound"].Value);

                                    ArrayDimensions dim = new ArrayDimensions { LoBound = lo, UpBound = hi };
                                    var.Dimensions.Add(dim);
                                }
                                MakeArrayLevel(var, downToLevel);

                            }

                        }
                    }
                }
            }
            // When Value is still empty at this point, it is filled from DisplayType.
            if (String.IsNullOrEmpty(ret.Value))
                ret.Value = ret.DisplayType;

            int vFlags = 0;
            // VFlags is hexadecimal, and a missing or invalid attribute leaves 0. Bit 0x1000000
            // marks the variable as hidden, so VFlags="1000000" sets Hidden.
            Int32.TryParse(variableX.GetAttribute("VFlags", ""), System.Globalization.NumberStyles.HexNumber, null, out vFlags);

            if ((vFlags & 0x1_00_00_00) != 0)
            {
                ret.Hidden = true;
            }

            ret.VFlags = vFlags;

            if (downToLevel >= 0)
            {
                // Child OBJ elements are added on top of any members that the type expansion above
                // already created.
                foreach (XmlElement xmem in variableX.SelectNodes("OBJ"))
                {
                    ret.AddMember(GetVariable(xmem, downToLevel, includeTemp));
                }
            }
            return ret;
        }

        /// <summary>
        /// Builds element variables for the first dimension, running from LoBound to UpBound. The
        /// index counts from 0, so the first element sits at the array's own address: ARRAY[1..3]
        /// of a 2-byte type at 0x100 gives a[1], a[2] and a[3] at 0x100, 0x102 and 0x104.
        /// downToLevel is not reduced here, so every dimension expands at the same depth.
        /// </summary>
        void MakeArrayLevel(VariableArray variableArray, int downToLevel)
        {
            int index = 0;

            if (downToLevel >= 0)
            {
                for (int item = variableArray.Dimensions[0].LoBound; item <= variableArray.Dimensions[0].UpBound; item++)
                {
                    Variable itemVar;
                    if (variableArray.Dimensions.Count > 1)
                    {
                        itemVar = new VariableArray();
                        itemVar.Name = $"{variableArray.Name}[{item}]";
                        var itemVarArray = itemVar as VariableArray;
                        itemVarArray.BaseType = variableArray.BaseType;
                        itemVarArray.ElementSize = variableArray.ElementSize;
                        // The dimensions are copied and then the first one is removed, so each row
                        // carries only the remaining dimensions and the parent's list stays
                        // intact.
                        foreach (ArrayDimensions ad in variableArray.Dimensions)
                        {
                            itemVarArray.Dimensions.Add(ad);
                        }
                        itemVar.DisplayName = $"{variableArray.ShortName}[{item}]";
                        itemVarArray.Dimensions.RemoveAt(0);
                        // The row stride is the row's Count, read after the first dimension has
                        // been removed, multiplied by the element size.
                        itemVar.Address = variableArray.Address + (uint)(index * itemVarArray.Count * variableArray.ElementSize);
                        itemVar.Value = variableArray.DisplayType;
                        variableArray.AddMember(itemVar);
                        MakeArrayLevel(itemVarArray, downToLevel);
                    }
                    else
                    {
                        itemVar = new Variable();
                        itemVar.Type = variableArray.BaseType;

                        itemVar.Name = $"{variableArray.Name}[{item}]";
                        itemVar.DisplayName = $"{variableArray.ShortName}[{item}]";
                        itemVar.Address = variableArray.Address + (uint)(index * variableArray.ElementSize);
                        variableArray.AddMember(itemVar);

                        // Each element goes to MakeSubMembers, which adds fields only when the
                        // base type names a struct TYPE or a TYPE_DESCR.
                        MakeSubMembers(itemVar, downToLevel);
                    }
                    index++;
                }
            }
        }

        /// <summary>
        /// Built-in types use CPType.SizeOf. Only the "OTHER" text triggers a lookup, so DPPTR
        /// returns 0 without one.
        /// </summary>
        int GetTypeSize(string typeName)
        {
            CPType cpType = CPType.Parse(typeName);
            int ret = cpType.SizeOf();
            if (cpType.ToString() == "OTHER")
            {
                //here the size is not defined or it is a CUSTOMTYPE
                //see if we can figure it out
                string XPath = $"/{CPDev.ConfigManager.ConfigManager.ROM.gCPDevRootConst}/TARGET/GLOBAL/TYPE[@PName=\"{typeName}\"]";
                XmlElement xt = docDCP.SelectSingleNode(XPath) as XmlElement;
                if (xt == null)
                {
                    //type may not be in TARGETS/GLOBAL/TYPE, but be a type in situ in GLOBAL or LOCAL
                    string XPath1 = $"/{CPDev.ConfigManager.ConfigManager.ROM.gCPDevRootConst}/TARGET/DATA_MAP//TYPE_DESCR[@PName=\"{typeName}\"]";
                    xt = docDCP.SelectSingleNode(XPath1) as XmlElement;
                    if (xt == null)
                        return ret;       //here we give up
                    // The size of an inline TYPE_DESCR is the sum of the Size values of its direct
                    // OBJ children.
                    foreach (XmlNode xvar in xt.SelectNodes("OBJ"))
                    {
                        ret += Int32.Parse(xvar.Attributes["Size"].Value);
                    }

                }
                else
                {
                    ret = Int32.Parse(xt.GetAttribute("Size", ""));
                }
            }
            return ret;
        }

        /// <summary>
        /// Looks first for a named struct TYPE and then for an inline TYPE_DESCR anywhere under
        /// DATA_MAP; if neither exists, the variable gets no members. Both paths write attributes
        /// into the loaded document, replacing any written by earlier calls.
        /// </summary>
        void MakeSubMembers(Variable variable, int downToLevel, bool includeTemp = true)
        {
            string XPath = $"/{CPDev.ConfigManager.ConfigManager.ROM.gCPDevRootConst}/TARGET/GLOBAL/TYPE[@Status=\"struct type\" and @PName=\"{variable.Type}\"]";
            XmlNode xCustomType = docDCP.SelectSingleNode(XPath);
            if (xCustomType == null)
            {
                XPath = $"/{CPDev.ConfigManager.ConfigManager.ROM.gCPDevRootConst}/TARGET/DATA_MAP//TYPE_DESCR[@PName=\"{variable.Type}\"]";
                xCustomType = docDCP.SelectSingleNode(XPath);
                if (xCustomType == null)
                    return;

                // Each OBJ under the descriptor restarts the offset at 0, and its OBJ children are
                // laid out one after another: sizes 2 and 4 at base 0x200 give addresses 0x200 and
                // 0x202.
                foreach (XmlNode xfield in xCustomType.SelectNodes("OBJ"))
                {
                    XmlNodeList xMembers = xfield.SelectNodes("OBJ");
                    uint offset = 0;
                    foreach (XmlNode xMember in xMembers)
                    {
                        // A member's PName is the parent name, a dot and the member's LName, for
                        // example "Motor.Speed".
                        xMember.AddAttribute("PName", $"{variable.Name}.{xMember.Attributes["LName"].Value}");
                        // The member's address is written before GetVariable so its own members are
                        // built from it; the offset grows by each member's Size.
                        xMember.AddAttribute("Addr", (variable.Address + offset).ToString("X"));
                        xMember.AddAttribute("AdrType", "gdlabel");
                        Variable var = GetVariable(xMember as XmlElement, downToLevel, includeTemp);
                        // The address is set again after GetVariable because that call would use a
                        // gdlabel CAddr in preference to the Addr written above.
                        var.Address = variable.Address + offset;
                        offset += UInt32.Parse(xMember.Attributes["Size"].Value);
                        variable.AddMember(var);
                    }
                }
            }
            else
            {
                foreach (XmlNode xField in xCustomType.SelectNodes("FIELDS/FIELD"))
                {

                    xField.AddAttribute("PName", $"{variable.Name}.{xField.Attributes["LName"].Value}");
                    // ParentOffset is parsed as decimal and added to the parent address, then
                    // written as hex so that GetVariable can parse it back.
                    xField.AddAttribute("Addr", (variable.Address + UInt32.Parse(xField.Attributes["ParentOffset"].Value)).ToString("X"));
                    xField.AddAttribute("AdrType", "gdlabel");
                    Variable fvar = GetVariable(xField as XmlElement, downToLevel, includeTemp);
                    variable.AddMember(fvar);
                }
            }
        }
    }
}
