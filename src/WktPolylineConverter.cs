/*
 * Converts a WKT geometry field into a Rhino Polyline for CsvHelper by scanning the text once for
 * numbers. Each pair of numbers becomes a point with Z set to 0, in order of appearance.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using Rhino.Geometry;
using CsvHelper.Configuration.Attributes;
using Grasshopper.Kernel;
using Rhino.Collections;
using Rhino;
using Grasshopper;
using Rhino.Geometry.Intersect;
using QuikGraph;
using QuikGraph.Algorithms;
using QuikGraph.Algorithms.Observers;
using QuikGraph.Algorithms.ShortestPath;
using QuikGraph.Algorithms.Search;

namespace Talmeren
{
    public class WktPolylineConverter : DefaultTypeConverter
    {
        public override object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
        {
            // A blank field gives an empty polyline rather than null.
            if (string.IsNullOrWhiteSpace(text))
            {
                return new Polyline();
            }
            // Use Span<char> for a faster parsing operation
            return ParseWktFast(text.AsSpan());
        }

        private Polyline ParseWktFast(ReadOnlySpan<char> wktSpan)
        {
            // A simple parser for WKT coordinate lists.
            // It splits by spaces, commas and parentheses.
            Polyline polyline = new Polyline(wktSpan.Length / 20); // Pre-allocate capacity

            int start = 0;
            // Everything before the first digit or minus sign is skipped, which drops the geometry
            // keyword and the opening parentheses.
            while (start < wktSpan.Length && !IsDigitOrSign(wktSpan[start]))
            {
                start++; // Skip initial "LINESTRING (" or similar
            }

            int currentNumberStart = start;
            double x = 0;
            bool xSet = false;

            // Numbers are the text between delimiters, and consecutive delimiters such as ", " or
            // "((" give empty tokens that are passed over. Example: POLYGON ((0 0, 2 0, 2 1, 0 0))
            // gives four points: (0,0), (2,0), (2,1), (0,0).
            for (int i = start; i < wktSpan.Length; i++)
            {
                char currentChar = wktSpan[i];

                // Check for delimiters: space, comma, or either parenthesis
                if (currentChar == ' ' || currentChar == ',' || currentChar == '(' || currentChar == ')')
                {
                    // If we have a number to parse...
                    if (i > currentNumberStart)
                    {
                        if (double.TryParse(wktSpan.Slice(currentNumberStart, i - currentNumberStart).ToString(),
                            NumberStyles.Float, CultureInfo.InvariantCulture, out double num))
                        {
                            // x is held until the next number arrives, so a trailing odd number
                            // adds no point. A token that fails to parse leaves the pairing
                            // unchanged.
                            if (!xSet)
                            {
                                x = num;
                                xSet = true;
                            }
                            else
                            {
                                polyline.Add(x, num, 0);
                                xSet = false;
                            }
                        }
                    }
                    // The next token starts after this delimiter, whatever kind it is.
                    currentNumberStart = i + 1;
                }
            }
            return polyline;
        }

        private bool IsDigitOrSign(char c)
        {
            return char.IsDigit(c) || c == '-';
        }
    }
}
