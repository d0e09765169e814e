/*
 * Writes a linearisation result as CSV rows below the header that the base class has already put
 * in the buffer. saveToFile picks a layout by the stored Version. The 1.0 layout adds, in this
 * order: the timestamp, the encoder configuration with its serial numbers and LUT values, the
 * target and sampling settings, the non-linearity figures, the fit parameters and a table of
 * measurement points. Some numeric values are formatted with the invariant culture, so they always
 * use a point as the decimal separator.
 */
using System;
using System.Globalization;
using System.Linq;
using Quanorix.API.Exceptions;
using Quanorix.API.Hardware;
using Quanorix.API.Linearisation;

namespace Quanorix.API.FileWriter
{
    public class LinearisationFileWriter : CSVFileWriterBase<LinearisationBase>
    {
        public enum LinearisationCSVVerison { VER_1_0 }

        public LinearisationFileWriter(LinearisationCSVVerison version) : base((int)version) { }

        protected override void saveToFile(LinearisationBase result)
        {
            // The base class stores the enum as its int value. Only VER_1_0 has a layout. Any
            // other value throws before the base class reaches File.WriteAllText, so no file is
            // written.
            if (Version == (int)LinearisationCSVVerison.VER_1_0) saveToFile1_0(result);
            else throw new AssistException("Measurement CSV File Version not supported. Cannot save data.");
        }

        private void saveToFile1_0(LinearisationBase result)
        {
            // Date and time
            CSVStringBuilder.AppendLine($"Date, {result?.Result.TimeStamp.ToString("yyyy/MM/dd")}");
            CSVStringBuilder.AppendLine($"Time, {result?.Result.TimeStamp.ToString("HH:mm:ss")}");

            // encoder config
            CSVStringBuilder.AppendLine($"Encoder Configuration, {result?.Result.Configuration.ToString() ?? "N/A"}");
            // The three serial-number words are printed in decimal. The "-" fallback applies only
            // when result itself is null.
            CSVStringBuilder.AppendLine($"Serial Number 1, {result?.Result.Configuration.SN.SN1.ToString() ?? "-"}");
            CSVStringBuilder.AppendLine($"Serial Number 2, {result?.Result.Configuration.SN.SN2.ToString() ?? "-"}");
            CSVStringBuilder.AppendLine($"Serial Number 3, {result?.Result.Configuration.SN.SN3.ToString() ?? "-"}");
            // Each option falls back to "N/A" when Core or the option is null.
            CSVStringBuilder.AppendLine($"A - Orientation, {result?.Result.Configuration.Core?.Orientation?.ToString() ?? "N/A"}");
            CSVStringBuilder.AppendLine($"BB - MaxSpeed, {result?.Result.Configuration.Core?.MaxSpeed?.ToString() ?? "N/A"}");
            CSVStringBuilder.AppendLine($"CC - Resolution, {result?.Result.Configuration.Core?.Resolution?.ToString() ?? "N/A"}");
            CSVStringBuilder.AppendLine($"D - LUT, {result?.Result.Configuration.LUT?.LUTOption?.ToString() ?? "N/A"}");
            CSVStringBuilder.AppendLine($"E - Supply, {result?.Result.Configuration.Core?.Voltage?.ToString() ?? "N/A"}");
            // This one counter numbers the LUT rows here. It is reset to number the fit parameters
            // and the samples further down.
            int i = 0;
            // DecValue is the sign-extended form of each entry, so a raw 0xFFF is written as -1.
            foreach (var lut in result?.Result.Configuration.LUT?.Entries) CSVStringBuilder.AppendLine($"LUT Value {i++}, {lut.DecValue}");

            // Linearisation settings
            CSVStringBuilder.AppendLine($"Target, {result?.Result.Configuration.Core.Target?.Name ?? "Unknown"}");
            // The label and unit come from the target when it has them. The period is formatted
            // with the invariant culture, so a decimal comma can never be read as an extra column.
            CSVStringBuilder.AppendLine($"{result?.Result.Configuration.Core.Target?.ResolutionDescription ?? "Target Period"}, {result?.Result.Configuration.Core.Target?.PeriodValue.ToString(CultureInfo.InvariantCulture) ?? "Unknown"} [{result?.Result.Configuration.Core.Target?.ResolutionUnit ?? "-"}]");
            // The resolution is read from the InterfaceBoard singleton. The field is left empty
            // when Instance is null.
            CSVStringBuilder.AppendLine(FormattableString.Invariant($"Reference Resolution, {InterfaceBoard.Instance?.ReferenceEncoderResolution}"));
            CSVStringBuilder.AppendLine($"Sampling, {result?.Configuration?.Mode.ToString() ?? "N/A"}");
            CSVStringBuilder.AppendLine($"Method, {result?.Configuration?.Method.ToString() ?? "N/A"}");
            CSVStringBuilder.AppendLine($"Direction, {result?.Configuration?.Direction.ToString() ?? "N/A"}");
            CSVStringBuilder.AppendLine($"Inverted, {result?.Configuration?.Invert.ToString() ?? "N/A"}");
            // Only a NEW_LINEARISATION goal writes separate before and after rows. Every other
            // goal writes only NonLinearityPost, as the evaluation result.
            if (result != null && result.Configuration.Goal == LinearisationConfiguration.GoalEnum.NEW_LINEARISATION)
            {
                char plusMinus = '\u00B1';
                // "F3" keeps three decimals, so 0.01234 is written as 0.012, preceded by the
                // plus-minus sign.
                CSVStringBuilder.AppendLine($"Non-linearity before linearisation, {plusMinus}{result?.NonLinearityPrior.ToString("F3", CultureInfo.InvariantCulture) ?? "0.0"} [{result?.Result.Configuration.Core.Target?.PositionUnit ?? "N/A"}]");
                CSVStringBuilder.AppendLine($"Non-linearity after linearisation, {plusMinus}{result?.NonLinearityPost.ToString("F3", CultureInfo.InvariantCulture) ?? "0.0"} [{result?.Result.Configuration.Core.Target?.PositionUnit ?? "N/A"}]");
            }
            else
            {
                CSVStringBuilder.AppendLine($"Non-linearity evaluation result, {result?.NonLinearityPost.ToString("F3", CultureInfo.InvariantCulture) ?? "0.0"} [{result?.Result.Configuration.Core.Target?.PositionUnit ?? "N/A"}]");
            }

            // fit params
            i = 0;
            foreach (var p in result?.Parameters) CSVStringBuilder.AppendLine(FormattableString.Invariant($"Fit Parameter {i++}, {p}"));

            // Measurements
            i = 0;
            // The Quanorix position goes in the Sensor 1 column. This layout always writes 0 for
            // sensors 2 and 3.
            CSVStringBuilder.AppendLine("Sample, Reference Value, Sensor 1 Value, Sensor 2 Value, Sensor 3 Value");
            // Clusters are sorted by their Quanorix position and their points by reference
            // position, so the sample index runs in position order, not in capture order.
            foreach(var c in result?.MeasurementClusters.Values.OrderBy(x => x.QuanorixPosition))
            {
                foreach(var p in c.Points.OrderBy(x => x.ReferencePosition))
                {
                    // Data rows have no space after the commas, while the header rows do.
                    CSVStringBuilder.AppendLine(FormattableString.Invariant($"{i++},{p.ReferencePosition},{p.QuanorixPosition}, 0, 0"));
                }
            }
        }
    }
}
