/*
 * Parses curve files into Curve objects from two text layouts: a tab-separated .curve layout, read
 * from a path or a stream, and a space-aligned .340 layout read from a path. Each path drops empty
 * lines first, reads four header values into Name, SerialNumber, Format and Limit, then treats
 * every line from a fixed index onward as one breakpoint. I/O errors and most malformed-content
 * errors are rethrown as IOException with a fixed message.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace PrisaDex.MCSPlatform.SensorCurves
{
    public class CurveFileReader : ICurveReader
    {
        private const string CorruptedFileError = "The selected Curve file was not in the correct format.";
        private const string FileReadError = "An error occured while trying to read from the file.";

        public Curve ReadFile(string filename)
        {
            var extension = Path.GetExtension(filename);

            // Only a .curve extension, in any case, selects the tab layout; every other extension,
            // or none, is parsed as .340.
            return string.Equals(extension, ".curve", StringComparison.OrdinalIgnoreCase) ? ReadDotCurve(filename) : ReadDot340(filename);
        }

        public Curve ReadDotCurve(Stream curveStream)
        {
            string[] lines;
            using (var reader = new StreamReader(curveStream))
            {
                // Splits on any line-ending style and drops empty entries, matching the path
                // reader's empty-line filter so the indexes line up; disposing the reader also
                // closes the caller's stream.
                lines = reader.ReadToEnd().Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            }

            var curve = new Curve();

            ParseDotCurveHeader(lines, curve);

            ParseDotCurveBreakpoints(lines, curve);

            return curve;
        }

        #region Private .curve parsing
        private Curve ReadDotCurve(string filename)
        {
            string[] lines;
            try
            {
                // Only truly empty lines are dropped; a line of spaces stays and shifts every
                // index below.
                lines = File.ReadAllLines(filename).Where(line => !string.IsNullOrEmpty(line)).ToArray();
            }
            catch (IOException e)
            {
                throw new IOException(FileReadError, e);
            }

            var curve = new Curve();

            ParseDotCurveHeader(lines, curve);

            ParseDotCurveBreakpoints(lines, curve);

            return curve;
        }

        private void ParseDotCurveHeader(string[] lines, Curve curve)
        {
            string ParseDotCurveColumnTwo(string line)
            {
                // Takes the text after the first tab, e.g. "Data Format:<tab>4<tab>(...)" gives
                // "4".
                return line.Split('\t')[1];
            }

            try
            {
                curve.Name = ParseDotCurveColumnTwo(lines[0]);
                curve.SerialNumber = ParseDotCurveColumnTwo(lines[1]);
                // The integer is cast straight to CurveFormats; only missing lines or tabs become
                // IOException here, so a non-numeric format throws FormatException.
                curve.Format = (CurveFormats)int.Parse(ParseDotCurveColumnTwo(lines[2]));
                curve.Limit = ParseDotCurveColumnTwo(lines[3]);
            }
            catch (IndexOutOfRangeException ex)
            {
                throw new IOException(FileReadError, ex);
            }
        }

        private void ParseDotCurveBreakpoints(string[] lines, Curve curve)
        {
            double ParseDouble(string val)
            {
                try
                {
                    return double.Parse(val, CultureInfo.InvariantCulture);
                }
                catch (FormatException ex)
                {
                    throw new IOException(CorruptedFileError, ex);
                }
            }

            // Index 5 skips the four header lines and the column-title line at index 4, because
            // the blank line the writer puts before that title was filtered out.
            for (int lineNumber = 5; lineNumber < lines.Length; ++lineNumber)
            {
                var fields = lines[lineNumber].Split('\t');
                Breakpoint newBreakpoint;
                try
                {
                    // Exactly three fields gives a spline point with curvature; any other count
                    // uses the first two, and fewer than two throws IndexOutOfRangeException,
                    // converted below.
                    newBreakpoint = (fields.Length == 3) ? new Breakpoint(ParseDouble(fields[0]), ParseDouble(fields[1]), ParseDouble(fields[2])) : new Breakpoint(ParseDouble(fields[0]), ParseDouble(fields[1]));
                }
                catch (IndexOutOfRangeException ex)
                {
                    throw new IOException(CorruptedFileError, ex);
                }

                curve.Breakpoints.Add(newBreakpoint);
            }
        }
        #endregion

        #region Private .340 parsing
        private Curve ReadDot340(string filename)
        {
            string[] lines;

            try
            {
                lines = File.ReadAllLines(filename).Where(line => !string.IsNullOrEmpty(line)).ToArray();
            }
            catch (IOException e)
            {
                throw new IOException(FileReadError, e);
            }

            var curve = new Curve();

            // These helpers are local functions declared after the return; they capture lines and
            // curve from this scope.
            ParseDot340Header();
            ParseDot340Breakpoints();

            return curve;

            #region helper functions
            string ParseCurveInfoFromLine(string line)
            {
                // Splits on ':' and '(' and keeps the trimmed second piece, e.g. "SetPoint Limit:
                // 325.0      (Kelvin)" gives "325.0"; a value containing either character is cut
                // off there.
                return line.Split(new[] { ':', '(' }, StringSplitOptions.RemoveEmptyEntries)[1].Trim();
            }

            double ParseSensorUnitValueFromLine(string line)
            {
                try
                {
                    // An empty separator array splits on whitespace; field 0 is the point number,
                    // so field 1 is the sensor value.
                    return double.Parse(line.Split(Array.Empty<char>(), StringSplitOptions.RemoveEmptyEntries)[1].Trim(), CultureInfo.InvariantCulture);
                }
                catch (FormatException ex)
                {
                    throw new IOException(CorruptedFileError, ex);
                }
                catch (IndexOutOfRangeException ex)
                {
                    throw new IOException(CorruptedFileError, ex);
                }
            }

            double ParseTemperatureValueFromLine(string line)
            {
                try
                {
                    // Field 2 is the temperature, e.g. "  1  1.50000       300.000" gives 300.
                    return double.Parse(line.Split(Array.Empty<char>(), StringSplitOptions.RemoveEmptyEntries)[2].Trim(), CultureInfo.InvariantCulture);
                }
                catch (FormatException ex)
                {
                    throw new IOException(CorruptedFileError, ex);
                }
                catch (IndexOutOfRangeException ex)
                {
                    throw new IOException(CorruptedFileError, ex);
                }
            }

            void ParseDot340Header()
            {
                try
                {
                    curve.Name = ParseCurveInfoFromLine(lines[0]);
                    curve.SerialNumber = ParseCurveInfoFromLine(lines[1]);
                    curve.Format = (CurveFormats)int.Parse(ParseCurveInfoFromLine(lines[2]));
                    curve.Limit = ParseCurveInfoFromLine(lines[3]);
                }
                catch (IndexOutOfRangeException ex)
                {
                    throw new IOException(CorruptedFileError, ex);
                }
            }

            void ParseDot340Breakpoints()
            {
                // Index 7 skips six header lines plus the column title once blank lines are gone;
                // .340 points use the two-value constructor, so Curvature stays 0.
                for (int lineNumber = 7; lineNumber < lines.Length; ++lineNumber)
                {
                    curve.Breakpoints.Add(new Breakpoint(ParseSensorUnitValueFromLine(lines[lineNumber]), ParseTemperatureValueFromLine(lines[lineNumber])));
                }
            }
            #endregion
        }
        #endregion
    }
}
