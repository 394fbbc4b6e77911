/*
 * Reads a schedule from XML into a ShiftAssigner. The file, text and reader entry points all end
 * in ParseSchedule. It expects a Schedule element, an optional ProblemFile element, and then
 * employee elements whose child elements each become an AssignmentRequest. Failures to open or
 * parse are written to the log and returned to the caller as null rather than thrown.
 */
using System;
using System.IO;
using System.Xml;

namespace App.Rules
{
    internal class ShiftRecord
    {
        internal enum ShiftKind
        {
            First,
            Second,
            Third
        }

        internal int Index;
        internal double Hours;
        internal int Priority;
        internal ShiftKind Kind;
        internal DayOfWeek Day;

        internal ShiftRecord(int index, double hours, int priority, ShiftKind kind, DayOfWeek day)
        {
            this.Index = index;
            this.Hours = hours;
            this.Priority = priority;
            this.Kind = kind;
            this.Day = day;
        }
    }

    internal class ScheduleReader
    {
        /// <summary>
        /// Each parse replaces this before returning it, so it holds the result of the most recent
        /// parse.
        /// </summary>
        private ShiftAssigner assigner;

        /// <summary>
        /// This name is both the required opening tag and the closing tag that ends the employee
        /// loop.
        /// </summary>
        internal const string RootElementName = "Schedule";

        internal ScheduleReader()
        {

        }

        internal ShiftAssigner LoadFile(string path)
        {
            // Ignoring whitespace and comments lets the reader land on markup after each read,
            // which the Name comparisons in ParseSchedule depend on.
            var settings = new XmlReaderSettings() {
                ConformanceLevel = ConformanceLevel.Fragment,
                IgnoreWhitespace = true,
                IgnoreComments = true
            };
            var reader = default(XmlReader);
            var stream = default(System.IO.FileStream);
            try {
                stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                reader = XmlReader.Create(stream, settings);
            }
            catch (Exception ex) {
                Log.Write("Error: " + ex.Message);
                // The stream is still null if the open itself failed.
                stream?.Dispose();
                return null;
            }
            ShiftAssigner result = LoadXml(reader);
            // LoadXml catches parse exceptions, so this dispose is reached whether or not parsing
            // succeeded.
            stream?.Dispose();
            return result;
        }

        internal ShiftAssigner LoadText(StreamReader text)
        {
            try {
                var settings = new XmlReaderSettings() {
                    ConformanceLevel = ConformanceLevel.Fragment,
                    IgnoreWhitespace = true,
                    IgnoreComments = true
                };
                // The caller keeps ownership of text; it is not disposed here.
                var reader = XmlReader.Create(text, settings);
                return ParseSchedule(reader);
            }
            catch (Exception ex) {
                Log.Write("Error: " + ex.Message);
                return null;
            }
        }

        internal ShiftAssigner LoadXml(XmlReader reader)
        {
            try {
                return ParseSchedule(reader);
            }
            catch (Exception ex) {
                Log.Write("Error: " + ex.Message);
                return null;
            }
        }

        private ShiftAssigner ParseSchedule(XmlReader reader)
        {
            string problemFile = null;
            reader.MoveToContent();
            // Throws if the first element is not Schedule, and the caller's catch turns that into
            // a null result.
            reader.ReadStartElement(RootElementName);

            if (reader.Name.Equals("ProblemFile", StringComparison.Ordinal)) {
                // Reads the text and moves past the closing tag. Without this element the problem
                // file stays null.
                problemFile = reader.ReadElementContentAsString();
            }

            assigner = new ShiftAssigner(problemFile);

            while (!reader.EOF && !reader.Name.Equals(RootElementName, StringComparison.Ordinal)) {
                var employeeId = reader.GetAttribute("ID");


                // A self-closing employee element is stepped over and adds no requests, even
                // though its ID was read.
                if (reader.IsEmptyElement) {
                    reader.Read();
                }
                else {
                    reader.ReadStartElement("Employee");

                    // Runs until the reader reaches the Employee end tag.
                    while (!reader.Name.Equals("Employee", StringComparison.Ordinal)) {
                        string shiftId = null;
                        string shiftTypeId = null;

                        if (reader.Name.Equals("Shift", StringComparison.Ordinal)) {
                            shiftId = reader.GetAttribute("ID");
                            shiftTypeId = reader.GetAttribute("shiftID");

                        }

                        // Each child element yields one request, whatever its name. For a child
                        // other than Shift, both shift ids are null.
                        if (reader.IsEmptyElement) {
                            reader.Read();
                        }
                        else {
                            Log.Write("Warning: Unknown element <" + reader.Name + "> (" + ScheduleXmlReader.DescribePosition(reader) + ").");
                            // Skip moves past the element and all of its content to the next
                            // sibling.
                            SkipElement(reader);
                        }
                        assigner.AddRequest(new AssignmentRequest(employeeId, shiftId, shiftTypeId));
                    }
                    // Consumes the Employee end tag, so the outer loop sees either the next
                    // employee or the Schedule end tag.
                    reader.ReadEndElement();
                }
            }

            return assigner;
        }

        private void SkipElement(XmlReader reader)
        {
            reader.Skip();
        }
    }
}
