/*
 * Writes a Curve to disk as text, choosing the layout by extension: aligned fixed-width columns
 * with numbered points for .340, tab-separated values otherwise. Both layouts build a header block
 * and one line per breakpoint in ascending Sensor order as strings before the file is opened. Line
 * positions match what CurveFileReader expects once blank lines are dropped.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace PrisaDex.MCSPlatform.SensorCurves
{
    public class CurveFileWriter
    {
        private const string FileWriteError = "Unable to write curve to file.";

        public void WriteToFile(Curve curve, string fileName)
        {
            try
            {
                string curveHeader, curveBreakPoints;

                // Exact match on ".340"; any other extension, including none, gets the .curve
                // layout.
                if (Path.GetExtension(fileName)?.Equals(".340") ?? false)
                {
                    curveHeader = GetHeaderDot340(curve);
                    curveBreakPoints = GetBreakpointsDot340(curve);
                }
                else
                {
                    curveHeader = GetHeaderDotCurve(curve);
                    curveBreakPoints = GetBreakpointsDotCurve(curve);
                }

                // write to file
                using (var writer = new StreamWriter(fileName, false))
                {
                    // The writer was opened with append false, so an existing file is overwritten
                    // by this single write.
                    writer.Write(curveHeader + curveBreakPoints);
                }
            }
            catch (IOException e)
            {
                // Keeps the original exception as the inner exception under a fixed message.
                throw new IOException(FileWriteError, e);
            }
        }

        #region .curve formatting
        private string GetBreakpointsDotCurve(Curve curve)
        {
            var builder = new StringBuilder();

            // Sorted by Sensor, so file order does not depend on collection order.
            foreach (var bp in curve.SortedBreakpoints)
            {
                var breakpointLine = this.GetDotCurveLine(bp, curve.IsSpline);
                builder.AppendLine(breakpointLine);
            }

            return builder.ToString();
        }

        private string GetDotCurveLine(Breakpoint bp, bool spline)
        {
            // Six-decimal scientific notation in invariant culture, e.g. 300 gives 3.000000E+02
            // and 0.5 gives 5.000000E-01; sensor comes first, matching the reader's field order.
            var temperatureString = bp.Temperature.ToString("0.000000E+00", CultureInfo.InvariantCulture);
            var sensorString = bp.Sensor.ToString("0.000000E+00", CultureInfo.InvariantCulture);
            // Spline curves get a third tab field, which the reader takes as curvature.
            var curvatureString = spline ? "\t" + bp.Curvature.ToString("0.000000E+00", CultureInfo.InvariantCulture) : string.Empty;
            return sensorString + "\t" + temperatureString + curvatureString;
        }

        private string GetHeaderDotCurve(Curve curve)
        {
            var header = new StringBuilder();

            header.AppendLine("Sensor Model:\t" + curve.Name);
            header.AppendLine("Serial Number:\t" + curve.SerialNumber);
            // The numeric format sits between tabs so the reader's second-column parse gets just
            // the number.
            header.AppendLine("Data Format:\t" + ((int)curve.Format).ToString() + "\t(" + curve.UnitsType + "/Kelvin)");
            header.AppendLine("SetPoint Limit:\t" + curve.Limit);
            header.AppendLine();
            header.Append("Measurement (" + curve.UnitsType + ")\tTemp (K)");
            // Relies on the enum's numeric order: formats at or above VoltsSpline get a Curvature
            // column title.
            if (curve.Format < CurveFormats.VoltsSpline)
            {
                header.AppendLine();
            }
            else
            {
                header.AppendLine("\tCurvature");
            }

            return header.ToString();
        }
        #endregion

        #region .340 formatting
        private string GetBreakpointsDot340(Curve curve)
        {
            var builder = new StringBuilder();

            for (int index = 0; index < curve.SortedBreakpoints.Count; index++)
            {
                var pointNo = index + 1;
                // Right-aligns the point number in three characters: 1 becomes "  1", 42 becomes "
                // 42", 100 stays "100"; from 1000 on the column widens.
                if (pointNo < 100)
                {
                    builder.Append(" ");
                }

                if (pointNo < 10)
                {
                    builder.Append(" ");
                }

                builder.Append(pointNo.ToString() + "  ");

                // Converting value to string for given format type
                builder.Append(FormatUnitString(curve.SortedBreakpoints[index].Sensor));
                builder.Append(FormatTempString(curve.SortedBreakpoints[index].Temperature));

                // End line
                builder.Append("\r\n");
            }

            return builder.ToString();
        }

        private string FormatTempString(double temperature)
        {
            // The en-US culture fixes '.' as the decimal separator whatever the machine's locale.
            var culture = CultureInfo.CreateSpecificCulture("en-US");
            string format;
            // Pads magnitudes below 1000 to seven characters: 4.2 gives "  4.200", 77.35 gives "
            // 77.350", 300 gives "300.000".
            if (Math.Abs(temperature) < 10)
            {
                format = temperature.ToString("'  '0.000", culture);
            }
            else if (Math.Abs(temperature) < 100)
            {
                format = temperature.ToString("' '00.000", culture);
            }
            else
            {
                format = temperature.ToString("000.000", culture);
            }

            return format;
        }

        private string FormatUnitString(double sensor)
        {
            string format;

            var culture = CultureInfo.CreateSpecificCulture("en-US");
            // Each band keeps six significant digits: 1.5 gives 1.50000, 123.4 gives 123.400,
            // 123456 gives 123456; below 1 or from 1,000,000 up it switches to exponent form, e.g.
            // 0.5 gives 5.00000E-01.
            if (Math.Abs(sensor) < 1)
            {
                format = sensor.ToString("0.00000E00", culture) + Spaces(3); // 0.00000E-00
            }
            else if (Math.Abs(sensor) < 10)
            {
                format = sensor.ToString("0.00000", culture) + Spaces(7); // 0.00000
            }
            else if (Math.Abs(sensor) < 100)
            {
                format = sensor.ToString("00.0000", culture) + Spaces(7); // 00.0000
            }
            else if (Math.Abs(sensor) < 1000)
            {
                format = sensor.ToString("000.000", culture) + Spaces(7); // 000.000
            }
            else if (Math.Abs(sensor) < 10000)
            {
                format = sensor.ToString("0000.00", culture) + Spaces(7); //  0000.00
            }
            else if (Math.Abs(sensor) < 100000)
            {
                format = sensor.ToString("00000.0", culture) + Spaces(7); // 00000.0
            }
            else if (Math.Abs(sensor) < 1000000)
            {
                format = sensor.ToString("000000", culture) + Spaces(7); // 000000
            }
            else
            {
                format = sensor.ToString("0.00000E00", culture) + Spaces(3);
            }

            return format;
        }

        private string Spaces(int n)
        {
            return new string(' ', n);
        }

        private string GetHeaderDot340(Curve curve)
        {
            var header = new StringBuilder();

            header.AppendLine("Sensor Model:   " + curve.Name);
            header.AppendLine("Serial Number:  " + curve.SerialNumber);
            header.AppendLine("Data Format:    " + ((int)curve.Format).ToString() + "      (" + curve.UnitsType + " vs. Kelvin)");
            header.AppendLine("SetPoint Limit: " + curve.Limit + "      (Kelvin)");
            header.AppendLine("Temperature coefficient:  " + curve.Coefficient + " (" + curve.CoefficientType + ")");
            // The reader skips this line and takes every data line that follows, so the count is
            // informational.
            header.AppendLine("Number of Breakpoints:   " + curve.Breakpoints.Count.ToString());
            // These blank lines vanish on reading, leaving the first point at index 7.
            header.AppendLine();
            header.AppendLine("No.   Units  Temperature (K)");
            header.AppendLine();

            return header.ToString();
        }
        #endregion
    }
}
