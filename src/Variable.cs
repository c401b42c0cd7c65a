/*
 * Holds one named PLC variable: its value as text, its type name, address, task and display
 * format, plus optional child variables. Writes arrive through Value, or through DisplayValue and
 * Parse, which turn user text into the stored numeric text by type. Reads go through
 * DisplayValueAs, which decodes the stored text into a readable form and sets Valid as a side
 * effect. Property setters raise PropertyChanged, and Value also raises ValueChanged, so lists and
 * bindings can follow changes.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml;

namespace ProcDCP
{
    [Serializable()]
    public class Variable : INotifyPropertyChanged
    {
        /// <summary>
        /// When true, both the Value setter and Parse ignore every write.
        /// </summary>
        public bool Constant;
        /// <summary>
        /// Written by DisplayValueAs on each read, so it reflects the last rendering rather than
        /// the last write.
        /// </summary>
        public bool Valid;
        /// <summary>
        /// Byte width that DisplayWithBase renders. Only 1, 2, 4 or 8 give a result. The
        /// constructor sets 0, which renders as radix#ERROR.
        /// </summary>
        public int Size = 0;
        public int VFlags = 0;

        public string TypeStatus = null;

        /// <summary>
        /// Stays null until the first AddMember, so SubMembers can return null.
        /// </summary>
        List<Variable> subMembers = null;
        public event EventHandler ValueChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        protected virtual void OnValueChanged(EventArgs e)
        {
            EventHandler handler = ValueChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #region SubMembers
        public List<Variable> SubMembers
        {
            get { return subMembers; }
        }

        public Variable Parent
        {
            get; set;
        }

        /// <summary>
        /// Returns false and adds nothing for a null member. Otherwise it sets the member's Parent
        /// before appending it.
        /// </summary>
        public bool AddMember(Variable member)
        {
            if (member == null)
                return false;

            member.Parent = this;

            if (subMembers == null)
                subMembers = new List<Variable>();

            SubMembers.Add(member);
            return true;
        }
        #endregion SubMembers

        #region Name and Type
        string sName;
        public string Name
        {
            get { return sName; }
            set {
                sName = value;
                NotifyPropertyChanged("Name");
            }
        }

        string sDisplayName;
        public string DisplayName
        {
            get { return sDisplayName; }
            set
            {
                sDisplayName = value;
                NotifyPropertyChanged("DisplayName");
            }
        }

        uint uAddress;
        public uint Address
        {
            get { return uAddress; }
            set
            {
                uAddress = value;
                NotifyPropertyChanged("Address");
            }
        }

        TaskData mTask;
        public TaskData Task
        {
            get { return mTask; }
            set
            {
                mTask = value;
                NotifyPropertyChanged("Task");
            }
        }

        string mType;
        public string Type
        {
            get { return mType; }
            set
            {
                // Every "$DEFAULT." occurrence is removed, so "$DEFAULT.MyType" is stored as
                // "MyType". The type-based switches below then compare against the stripped name.
                mType = value.Replace("$DEFAULT.", "");
                NotifyPropertyChanged("Type");
            }
        }

        /// <summary>
        /// Matches any type name that ends in BOOL, ignoring case.
        /// </summary>
        public bool IsBOOL()
        {
            return Type.EndsWith("BOOL", StringComparison.InvariantCultureIgnoreCase);
        }

        #endregion

        #region Value management
        string sValue;
        public string Value
        {
            get { return sValue; }
            set
            {
                // Constant variables silently drop the write and raise no events.
                if (Constant) 
                    return;

                bool changed = false;
                if (sValue != value) changed = true;

                // The old rendering is taken before the assignment, so DisplayValue is announced
                // only when its text really changes. Example: for FINT, "1000" becomes "1.000".
                string oldDisplayValue = this.DisplayValue;
                sValue = value;

                if (changed)
                {
                    OnValueChanged(new EventArgs());
                    NotifyPropertyChanged("Value");
                    if (oldDisplayValue != this.DisplayValue) NotifyPropertyChanged("DisplayValue");
                }
            }
        }
        /// <summary>
        /// Converts the stored text with Convert.ChangeType, so text that does not parse as T
        /// throws to the caller.
        /// </summary>
        public T ValueAs<T>()
        {
            return (T)Convert.ChangeType(sValue, typeof(T));
        }

        public string ShortName
        {
            get
            {
                // Takes the last dot-separated segment, so "PRG.Motor.Speed" gives "Speed". A name
                // without dots is returned whole.
                string[] aux = Name.Split('.');
                return (aux[aux.Length - 1]);
            }
        }

        #endregion
        DisplayFormats displayFormat;
        public DisplayFormats DisplayFormat
        {
            get { return displayFormat; }
            // The property raised is DisplayValue, because changing the format changes the
            // rendered text and not the stored value.
            set
            {
                displayFormat = value;
                NotifyPropertyChanged("DisplayValue");
            }
        }

        public string DisplayValue
        {
            get
            {
                return DisplayValueAs(DisplayFormat);
            }
            set
            {
                // A null input is treated as empty text before Parse runs.
                if (value == null) value = string.Empty;
                Parse(value);
            }
        }

        public string DisplayValueAs(DisplayFormats format)
        {
            try
            {
                // The HEX, BIN and BOOL formats return here without touching Valid.
                switch (format)
                {
                    case DisplayFormats.HEX:
                        return DisplayWithBase(16);
                    case DisplayFormats.BIN:
                        return DisplayWithBase(2);
                    case DisplayFormats.BOOL:
                        return DisplayAsBool();
                }

                // Each type case below may clear this again.
                Valid = true;
                switch (Type)
                {
                    // Any integer gives TRUE when nonzero and FALSE when zero. Empty or
                    // non-integer text gives an empty string and Valid false.
                    case "BOOL":
                        if (string.IsNullOrEmpty(this.Value))
                        {
                            Valid = false;
                            return string.Empty;                                
                        }
                        else
                        {
                            int getbool;

                            Valid = int.TryParse(this.Value, out getbool);
                            if (Valid)
                            {
                                return (getbool != 0) ? "TRUE" : "FALSE";
                            }
                            else
                            {
                                return string.Empty;
                            }
                        }
                            
                    // The value packs hour, minute and second into bytes 3, 2 and 1, with byte 0
                    // used as milliseconds. Example: 203304192 is 0x0C1E2D00, which gives
                    // 12:30:45.
                    case "TIME_OF_DAY":
                        {
                            uint getTime;
                            Valid = uint.TryParse(this.Value, out getTime);
                            if (Valid == true)
                            {
                                byte[] parts = BitConverter.GetBytes(getTime);
                                try
                                {
                                    var gettod = new DateTime(1, 1, 1, parts[3], parts[2], parts[1], parts[0]);
                                    Valid = true;
                                    return gettod.ToString("HH:mm:ss");
                                }
                                catch
                                {
                                    Valid = false;
                                    // Out-of-range bytes make the DateTime constructor throw, so
                                    // the raw byte fields are shown instead.
                                    return string.Format("{0:d2}:{1:d2}:{2:d2}", parts[3], parts[2], parts[1]);
                                }
                            }
                            else
                            {
                                return string.Empty;
                            }
                        }
                    // Shown as the plain unsigned number, and only validated.
                    case "TIME":
                        {
                            uint getTime;
                            Valid = uint.TryParse(this.Value, out getTime);
                            if (Valid == true)
                            {
                                return string.Format("{0}", getTime);
                            }
                            else
                            {
                                return string.Empty;
                            }
                        }
                    // Year is byte 3 * 256 + byte 2, month is byte 1 and day is byte 0. Bytes 7
                    // and 208 give year 2000.
                    case "DATE":
                        {
                            uint getTime;
                            Valid = uint.TryParse(this.Value, out getTime);
                            if (Valid == true)
                            {
                                byte[] parts = BitConverter.GetBytes(getTime);
                                try
                                {
                                    var gettod = new DateTime(parts[3] * 256 + parts[2], parts[1], parts[0]);
                                    Valid = true;
                                    return gettod.ToString("yyyy-MM-dd");
                                }
                                catch
                                {
                                    Valid = false;
                                    return string.Format("{0:d4}-{1:d2}-{2:d2}", parts[3] * 256 + parts[2], parts[1], parts[0]);
                                }
                            }
                            else
                            {
                                return string.Empty;
                            }
                        }

                    // Eight bytes, from high to low: two year bytes, month, day, hour, minute,
                    // second, and byte 0 as milliseconds.
                    case "DATE_AND_TIME":
                        {
                            ulong getTime;
                            Valid = ulong.TryParse(this.Value, out getTime);
                            if (Valid == true)
                            {
                                byte[] parts = BitConverter.GetBytes(getTime);
                                try
                                {
                                    var gettod = new DateTime(parts[7] * 256 + parts[6], parts[5], parts[4], parts[3], parts[2], parts[1], parts[0]);
                                    Valid = true;
                                    return gettod.ToString("yyyy-MM-dd HH:mm:ss");
                                }
                                catch
                                {
                                    Valid = false;
                                    return string.Format("{0:d4}-{1:d2}-{2:d2} {3:d2}:{4:d2}:{5:d2}", parts[7] * 256 + parts[6], parts[5], parts[4], parts[3], parts[2], parts[1], parts[0]);
                                }
                            }
                            else
                            {
                                return string.Empty;
                            }
                        }

                    // Renders a count of thousandths with three decimals. For 1234 this gives
                    // "1.234". For 5, zero-padding makes "0005" and then "0.005". For -5 it makes
                    // "-0005" and then "-0.005". Text that does not parse renders as "0.000" and
                    // still counts as valid.
                    case "FINT":
                        {
                            int getInt;
                            int.TryParse(this.Value, out getInt);
                            var tmp = new System.Text.StringBuilder(getInt.ToString());
                            // Negative numbers pad after the sign, to five characters including
                            // the sign.
                            if (getInt < 0)
                                while (tmp.Length < 5) tmp.Insert(1, '0');
                            else
                                while (tmp.Length < 4) tmp.Insert(0, '0');
                            tmp.Insert(tmp.Length - 3, '.');

                            Valid = true;
                            return tmp.ToString();
                        }
                    case "REAL":
                    case "LREAL":
                        // Shown unchanged. Only the text "NaN" marks the value invalid.
                        if (this.Value == "NaN") Valid = false;
                        return this.Value;
                    // An empty value shows the type name in its place.
                    case "OTHER":
                        if (string.IsNullOrEmpty(this.Value))
                        {
                            return this.Type;
                        }
                        else
                        {
                            return this.Value;
                        }
                    case "INT":
                    default:
                        return this.Value;
                }
            }
            catch
            {
                // Any exception during rendering yields an empty string and marks the value
                // invalid.
                Valid = false;
                return "";
            }


        }

        /// <summary>
        /// Parses the value as a long, so any nonzero integer gives TRUE and non-numeric text gives
        /// an empty string.
        /// </summary>
        private string DisplayAsBool()
        {
            try
            {
                long getint = long.Parse(this.Value);
                return getint != 0 ? "TRUE" : "FALSE";
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Displays variable content with given base
        /// </summary>
        private string DisplayWithBase(int radix)
        {
            // Parses the text by type into little-endian bytes, then renders the number of bytes
            // given by Size in the chosen radix with a "radix#" prefix. Example: an INT "-1" with
            // Size 2 gives bytes FF FF, then 65535, then "16#ffff".
            string intStr = string.Empty;
            byte[] bytes = null;

            try
            {
                // A type not listed here gives radix#ERROR without reading Size.
                switch (this.Type)
                {
                    case "BOOL":
                        bytes = BitConverter.GetBytes((short)byte.Parse(this.Value)); break;
                    case "BYTE":
                    case "USINT":
                        bytes = BitConverter.GetBytes((short)byte.Parse(this.Value)); break;
                    case "INT":
                    case "SINT":
                        bytes = BitConverter.GetBytes(short.Parse(this.Value)); break;
                    case "UINT":
                        bytes = BitConverter.GetBytes(UInt16.Parse(this.Value)); break;
                    case "WORD":
                        bytes = BitConverter.GetBytes(UInt16.Parse(this.Value)); break;
                    case "REAL":
                        bytes = BitConverter.GetBytes(float.Parse(this.Value, System.Globalization.NumberFormatInfo.InvariantInfo)); break;
                    case "DINT":
                        bytes = BitConverter.GetBytes(int.Parse(this.Value)); break;
                    case "TIME_OF_DAY":
                    case "DATE":
                    case "TIME":
                    case "UDINT":
                    case "DWORD":
                        bytes = BitConverter.GetBytes(UInt32.Parse(this.Value)); break;
                    default: return String.Format("{0}#ERROR", radix);
                }

                // Size picks the width independently of the type. A width wider than the parsed
                // bytes throws and is caught as radix#ERROR.
                switch (this.Size)
                {
                    case 1:
                        intStr = Convert.ToString(bytes[0], radix); break;
                    case 2:
                        intStr = Convert.ToString(BitConverter.ToUInt16(bytes, 0), radix); break;
                    case 4:
                        intStr = Convert.ToString(BitConverter.ToUInt32(bytes, 0), radix); break;
                    case 8:
                        uint hi = BitConverter.ToUInt32(bytes, 0);
                        uint lo = BitConverter.ToUInt32(bytes, 4);
                        intStr = String.Format("{0}{1}",
                            Convert.ToString(hi, radix),
                            Convert.ToString(lo, radix));
                        break;
                    // Sizes other than 1, 2, 4 and 8 go to the catch below.
                    default: throw new FormatException();
                }
            }
            catch
            {
                return String.Format("{0}#ERROR", radix);
            }

            return string.Format("{0}#{1}", radix, intStr);

        }

        /// <summary>
        /// Converts string input into the variable byte array as defined by variable type
        /// </summary>
        public void Parse(string s)
        {

            // Constant variables are left unchanged, matching the Value setter.
            if (Constant)
                return;

            // Commas become dots for every type, so "1,5" reads as 1.5.
            s = s.Replace(",", ".");

            switch (Type)
            {
                case "BOOL":
                    {
                        byte getbool;
                        // Numbers from 0 to 255 store "1" or "0". TRUE and FALSE are accepted in
                        // any case. Any other text leaves Value unchanged.
                        if (byte.TryParse(s, out getbool)) Value = ((getbool != 0) ? "1" : "0");
                        else
                        {               // Try with TRUE / FALSE
                            if (s.ToUpper() == "TRUE") Value = "1";
                            if (s.ToUpper() == "FALSE") Value = "0";
                        }
                        break;
                    }
                case "TIME_OF_DAY":
                    {
                        DateTime gettod;
                        // A failed parse leaves DateTime at its default, so the stored value
                        // becomes 0. Byte 0 is always 0, which mirrors how the display code reads
                        // this layout.
                        DateTime.TryParse(s, out gettod);
                        uint tod = BitConverter.ToUInt32(new byte[] { 0, (byte)gettod.Second, (byte)gettod.Minute, (byte)gettod.Hour }, 0);
                        Value = tod.ToString();
                        break;
                    }
                case "DATE":
                    {
                        DateTime gettime;
                        DateTime.TryParse(s, out gettime);
                        // Builds the same byte layout that DisplayValueAs decodes for DATE,
                        // splitting the year into a low byte and a high byte.
                        uint tod = BitConverter.ToUInt32(new byte[] { (byte)gettime.Day, (byte)gettime.Month, (byte)(gettime.Year % 256), (byte)(gettime.Year / 256) }, 0);
                        Value = tod.ToString();
                        break;
                    }

                case "DATE_AND_TIME":
                    {
                        DateTime gettime;
                        DateTime.TryParse(s, out gettime);
                        // Eight bytes with byte 0 zero, in the layout DisplayValueAs reads for
                        // DATE_AND_TIME.
                        ulong tod = BitConverter.ToUInt64(new byte[] { 0, (byte)gettime.Second, (byte)gettime.Minute, (byte)gettime.Hour, (byte)gettime.Day, (byte)gettime.Month, (byte)(gettime.Year % 256), (byte)(gettime.Year / 256) }, 0);
                        Value = tod.ToString();
                        break;
                    }
                case "FINT":
                    {
                        // Count fraction here and update int, use string type to store values

                        long el = 0;
                        // Accumulates the digits as one integer while counting the digits after
                        // the dot.
                        char[] chars = s.ToCharArray();
                        var afterdot = 0;
                        var base1 = 10;
                        var signed = false;
                        var badot = false;

                        for (var i = 0; i < chars.Length; i++)
                        {
                            char ch = chars[i];
                            // A sign is allowed only as the first character. Anywhere else it
                            // throws FormatException to the caller.
                            if (ch == '+' || ch == '-')
                            {
                                if (i == 0)
                                {
                                    if (ch == '-') signed = true;
                                }
                                else
                                {
                                    throw new FormatException();
                                }
                            }
                            else if ('0' <= ch && ch <= '9')
                            {
                                el = el * base1;
                                el = el + Convert.ToInt64(ch) - 48;

                                if (badot)
                                    afterdot += 1;
                                // More than three fractional digits throws, because the value is
                                // kept in thousandths.
                                if (afterdot > 3) throw new FormatException();
                            }
                            else if (ch == '.')
                            {
                                badot = true;
                            }
                            else if (ch != '_')
                            {
                                // Underscores are skipped as digit separators. Any other character
                                // throws.
                                throw new FormatException();
                            }
                        }

                        if (signed)
                        {
                            el = -el;
                        }

                        // Scales to thousandths. "1.5" gives 15 with one fractional digit, then
                        // 1500. "-2" gives -2000, and "1_000" gives 1000000.
                        for (; afterdot < 3; afterdot++)
                        {
                            el = el * base1;
                        }

                        Value = el.ToString();
                        break;
                    }
                default:
                    {
                        // Other types store the text unchanged, with commas already replaced.
                        Value = s;
                        break;
                    }
            }
        }


        #region Constructors
        /// <summary>
        /// Name is set before DisplayName because ShortName reads Name.
        /// </summary>
        public Variable(string nName, string nType, uint nAddr)
        {
            Name = nName;
            DisplayName = ShortName;
            Address = nAddr;
            // Assigned to the field directly, so "$DEFAULT." is not stripped and no Type change is
            // raised.
            mType = nType;
            Size = 0; 
            Active = false;
            Constant = false;
            Valid = true;
        }
        public Variable(string nName, string nType, uint nAddr, TaskData task) : this(nName,nType, nAddr) {
            Task = task;
        }

        /// <summary>
        /// Leaves Name and Type null until they are assigned.
        /// </summary>
        public Variable() : base()
        { }
        #endregion

        #region Display
        bool bActive;
        public bool Active
        {
            get { return bActive; }
            set { bActive = value;  }
        }

        bool bHidden;
        public bool Hidden
        {
            get { return bHidden; }
            set { bHidden = value; }
        }

        #endregion

        /// <summary>
        /// Compares only name, type and address. Value, size and task are ignored.
        /// </summary>
        public bool IsEqual(Variable v)
        {
            if (v.Name != this.Name) return false;
            if (v.Type != this.Type) return false;
            if (v.Address != this.Address) return false;

            return true;
        }

        public Variable Myself
        {
            get { return this; }
        }

        /// <summary>
        /// VariableArray overrides this to show "ARRAY OF" followed by its element type.
        /// </summary>
        public virtual string DisplayType
        {
            get
            {
                return Type;
            }
        }

        public XmlNode DcpElement { get; set; }
    }
}
