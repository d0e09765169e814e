/*
 * Base for measurement targets (scales, code wheels, gears), holding unit labels, a period value,
 * an optional image and standard LUTs keyed by definition name. FromDatabase finds the target by
 * name and creates the subclass that matches the row's type ID. It then fills in the period, the
 * description, one entry per standard LUT column and the image. Subclasses supply the speed,
 * resolution and length-per-period calculations, and targets compare and hash by Name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;

using galverex.Serialization.ParameterNodes;
using galverex.Log;

using Quanorix.API.Database;
using Quanorix.API.Definitions;

namespace Quanorix.API.Product
{
    public abstract class Target : ConfigurationOption
    {
        public abstract string GetMaxSpeedString(byte option, double maxFreq);
        public abstract string GetResolutionString(byte option);
        public abstract double GetLengthPerPeriod();

        #region Properties
        public string Name { get; private set; }
        public string PositionUnit { get; protected set; }
        public string TargetUnit { get; protected set; }
        public string ResolutionUnit { get; protected set; }
        public string ResolutionDescription { get; protected set; }
        public string RefEncResolutionUnit { get; protected set; }
        public string RefEncResolutionDescription { get; protected set; }
        public string SpeedUnit { get; protected set; }
        public Image Image { get; private set; }

        private double _periodValue;
        public double PeriodValue
        {
            get { return _periodValue; }
            set { ChangeProperty(ref _periodValue, value, "PeriodValue"); }
        }
        public virtual string AxisTitleString => string.Empty;
        #endregion Properties
        #region Member
        /// <summary>
        /// Values may be null, from LUT columns that were empty; both HasNoStandardLUT checks skip
        /// such entries.
        /// </summary>
        public Dictionary<string, Quanorix.API.Hardware.EncoderLUT> StandardLUTs = new Dictionary<string, API.Hardware.EncoderLUT>();

        private Logger _logger;
        #endregion

        #region Methodes

        /// <summary>
        /// Passes code 0 and option 0 to the ConfigurationOption base; the logger is named after
        /// the target and receives FromDatabase's LUT errors.
        /// </summary>
        public Target(string targetName) :
            base((short)0, 0)
        {
            this.Name = targetName;
            _logger = new Logger("Target(" + Name + ")");
        }
        /// <summary>
        /// Returns false at the first non-null LUT whose key gives both the wanted air gap range
        /// and rotation flag, and returns true otherwise, including for an empty dictionary.
        /// </summary>
        public bool HasNoStandardLUT(AirGapRangeEnum airGap, bool IsRot180)
        {
            foreach (KeyValuePair<string, Quanorix.API.Hardware.EncoderLUT> item in StandardLUTs)
            {
                if (StdLutDefinitions.GetAirGapRange(item.Key) == airGap &&
                    StdLutDefinitions.IsRot180(item.Key) == IsRot180 &&
                    item.Value != null)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Matches on the loaded LUT's own option code, not on the dictionary key.
        /// </summary>
        public bool HasNoStandardLUT(LUTOptionCodeEnum lutOptionCode)
        {
            foreach (KeyValuePair<string, Quanorix.API.Hardware.EncoderLUT> item in StandardLUTs)
            {
                if (item.Value != null && item.Value.LUTOption.Code == (int)lutOptionCode)
                    return false;
            }
            return true;
        }
        public static Target FromDatabase(string targetName)
        {
            Target target = null;
            
            // Double quotes in the name are doubled so it stays inside the quoted literal, and a
            // null name becomes an empty string.
            string quotedName = (targetName ?? string.Empty).Replace("\"", "\"\"");
            DataRow resultRow = ProductDatabase.Instance.SelectFirst("* FROM Targets WHERE TargetName=\"" + quotedName + "\"");
            // When no row matches, null is returned.
            if (resultRow != null)
            {
                TargetTypeEnum targetTypeID = (TargetTypeEnum)DatabaseConnector.GetRowValue(resultRow, "TargetTypeID", 0);
                byte[] image = DatabaseConnector.GetRowValue<byte[]>(resultRow, "Image", new byte[0]);
                switch (targetTypeID)
                {
                    case TargetTypeEnum.SCALE: target = new Scale(targetName); break;
                    case TargetTypeEnum.CODEWHEEL: target = new Codewheel(targetName); break;
                    case TargetTypeEnum.GEAR: target = new Gear(targetName); break;
                }
                target.PeriodValue = DatabaseConnector.GetRowValue<double>(resultRow, "PeriodValue", 0.0);
                target.Description = DatabaseConnector.GetRowValue<string>(resultRow, "Description", string.Empty);
                foreach (string lutOptionCodeString in StdLutDefinitions.Names)
                {
                    string stdLutText = DatabaseConnector.GetRowValue<string>(resultRow, lutOptionCodeString, string.Empty);
                    // A LUT that fails to load is logged and left out of StandardLUTs while the
                    // remaining columns still load; an empty column is added with a null value.
                    try
                    {
                        Quanorix.API.Hardware.EncoderLUT stdLut = loadLUT(stdLutText, StdLutDefinitions.GetLutOption(lutOptionCodeString));
                        target.StandardLUTs.Add(lutOptionCodeString, stdLut);
                    }
                    catch(Exception ex)
                    {
                        target._logger.Error(ex.Message);
                    }
                }
                // An empty image column leaves Image null instead of decoding zero bytes.
                if (image.Length > 0)
                    target.Image = Image.FromStream(new System.IO.MemoryStream(image));
            }
            return target;
            
        }

        private static Quanorix.API.Hardware.EncoderLUT loadLUT(string text, LUTOption option)
        {
            // Null or empty text yields null, not an empty LUT; otherwise the LUT is created for
            // the file location, given its option, then filled from the text.
            if (!string.IsNullOrEmpty(text))
            {
                Quanorix.API.Hardware.EncoderLUT lut = new Quanorix.API.Hardware.EncoderLUT(ConfigurationLocation.FILE);
                lut.LUTOption = option;
                lut.FromString(text);
                return lut;
            }
            else
                return null;
        }
        public override string ToString()
        {
            return Name + "\n" + Description;
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        /// <summary>
        /// Equality and hash use only Name, so two targets of different types that share a name are
        /// equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Target && (obj as Target).Name == Name;
        }
        #endregion Methodes
    }
}
