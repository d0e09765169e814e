/*
 * Writes one measurement result as comma-separated text into the base class's CSVStringBuilder.
 * First comes a block of "name, value" header lines for date, serial numbers, configuration
 * options, LUT entries, target and sampling mode. A column header and one row per measured point
 * follow. saveToFile picks the layout from the version given to the constructor.
 */
using System;
using System.Text;
using System.IO;
using System.Globalization;

namespace Quanorix.API.FileWriter
{
    public class MeasurementFileWriter : CSVFileWriterBase<Results.MeasurementResult>
    {
        public enum MeasurementCSVVersion
        {
            VER_1_0
        }


        /// <summary>
        /// The enum value is passed to the base as a plain int, which saveToFile compares against
        /// later.
        /// </summary>
        public MeasurementFileWriter(MeasurementCSVVersion version)
            :base((int)version)
        {

        }

        protected override void saveToFile(Results.MeasurementResult result)
        {
            if(Version == (int)MeasurementCSVVersion.VER_1_0)
            {
                saveToFile1_0(result);
                return;
            }

            // Only VER_1_0 has a layout; any other version number throws instead of writing.
            throw new Exceptions.AssistException("Measurement CSV File Version not supported. Cannot save data.");
        }

        private void saveToFile1_0(Results.MeasurementResult result)
        {
            // The "/" and ":" in these formats stand for the current culture's date and time
            // separators, so they may differ between machines.
            CSVStringBuilder.AppendLine("Date, " + result.TimeStamp.ToString("yyyy/MM/dd"));
            CSVStringBuilder.AppendLine("Time, " + result.TimeStamp.ToString("HH:mm:ss"));
            CSVStringBuilder.AppendLine("Encoder Configuration, " + (result?.Configuration.ToString() ?? "N/A"));
            CSVStringBuilder.AppendLine("Serial Number 1, " + (result?.Configuration?.SN?.SN1.ToString() ?? "-"));
            CSVStringBuilder.AppendLine("Serial Number 2, " + (result?.Configuration?.SN?.SN2.ToString() ?? "-"));
            CSVStringBuilder.AppendLine("Serial Number 3, " + (result?.Configuration?.SN?.SN3.ToString() ?? "-"));
            CSVStringBuilder.AppendLine("A - Orientation, " + (result?.Configuration?.Core?.Orientation?.ToString() ?? "N/A"));
            CSVStringBuilder.AppendLine("BB - MaxSpeed, " + (result?.Configuration?.Core?.MaxSpeed?.ToString() ?? "N/A"));
            CSVStringBuilder.AppendLine("CC - Resolution, " + (result?.Configuration?.Core?.Resolution?.ToString() ?? "N/A"));
            CSVStringBuilder.AppendLine("D - LUT, " + (result?.Configuration?.LUT?.LUTOption?.ToString() ?? "N/A"));
            CSVStringBuilder.AppendLine("E - Supply, " + (result?.Configuration?.Core?.Voltage?.ToString() ?? "N/A"));
            int i = 0;
            // LUT values are numbered from 0 in entry order. i is reset afterwards so that the
            // sample numbers also start at 0.
            foreach(var lut in result?.Configuration?.LUT?.Entries)
            {
                CSVStringBuilder.AppendLine(string.Format("LUT Value {0}, {1}",i++, lut.DecValue));
            }
            i = 0;
            
            CSVStringBuilder.AppendLine("Target, " + (result?.Configuration.Core.Target?.Name ?? "Unknown"));

            // Falls back to "Target period", "Unknown" and "-" when the target is missing.
            CSVStringBuilder.AppendLine((result?.Configuration.Core.Target?.ResolutionDescription ?? "Target period") 
                + ", " + (result?.Configuration.Core.Target?.PeriodValue.ToString(CultureInfo.InvariantCulture) ?? "Unknown") + " [" + (result?.Configuration.Core.Target?.ResolutionUnit.ToString() ?? "-") + "]");
            CSVStringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, "Reference Resolution, {0} [{1}]", result?.ReferenceEncoderResolution,
                (result?.Configuration.Core.Target?.RefEncResolutionUnit ?? "")));

            CSVStringBuilder.AppendLine("Sampling, " + (result?.MeasurementMode.ToString() ?? "N/A"));

            CSVStringBuilder.AppendLine("Sample, Time [s], Reference Value [" + result?.Configuration.Core.Target?.PositionUnit + "], Sensor 1 Value [" 
                + result?.Configuration.Core.Target?.PositionUnit + "], Sensor 2 Value [" 
                + result?.Configuration.Core.Target?.PositionUnit + "], Sensor 3 Value ["
                + result?.Configuration.Core.Target?.PositionUnit + "]");

            bool startTimeSet = false;
            // This initial value is never written, because the first point always replaces it
            // before any time difference is taken.
            DateTime startTime = DateTime.Now;
            foreach (var point in result?.Points)
            {
                if (!startTimeSet)
                {
                    startTime = point.Item1;
                    startTimeSet = true;
                }
                // Time is given in seconds since the first point, so points at 10:00:00.0 and
                // 10:00:00.5 give 0 and 0.5. The invariant culture keeps '.' as the decimal mark
                // inside these comma-separated rows.
                CSVStringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}, {4}, {5}", i++, (point.Item1 - startTime).TotalSeconds, point.Item2, point.Item3, point.Item4, point.Item5));

                
            }
        }
    }
}
