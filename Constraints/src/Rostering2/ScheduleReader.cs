using System;
using System.IO;
using System.Xml;

namespace Rostering2
{
    /// <summary>
    /// Used for binding a read xml solution.
    /// By this class possible errors are recognized.
    /// </summary>
    public class ScheduleReader
    {
		// Variables
		/// <summary>
		/// This field defines the name of a xml element.
		/// The value of this field is "Roster".
		/// </summary>
		internal const string RootElementName = "Roster";

        /// <summary>
        /// In future versions of the API this parameter is not used anymore.
        /// </summary>
        [Obsolete("This field is no longer used and will be removed in future versions.")]
        public bool ValidateOnLoad = false;

        /// <summary>
        /// The solution that is filled while reading.
        /// </summary>
        private ScheduleSolution readSolution;


        /// <summary>
        /// In future versions of the API this parameter is not used anymore.
        /// </summary>
        [Obsolete("This field is no longer used and will be removed in future versions. To validate the XML use instead ELTERO.NRP.Core.Tools.XmlValidator.IsXmlValid(string xmlFilePath, string schemaFilePath).")]
        public bool ValidateXml = true;

	/// <summary>
	/// Reads the solution from the xml file under <paramref name="filepath"/>.
	/// Returns null if the file cannot be opened or read.
	/// </summary>
	/// <param name="filepath">the xml file to read</param>
        public ScheduleSolution LoadFile(string filepath)
        {
            XmlReaderSettings xset = new XmlReaderSettings();
            ScheduleSolution solution = null;
            XmlReader xreader;
            FileStream fstream = null;

            // Fragment conformance lets the reader accept input that is not a single well-formed
            // document, such as text with more than one top-level node; whitespace and comments
            // are skipped so that Name checks in Read land on elements.
            xset.ConformanceLevel = ConformanceLevel.Fragment;
            xset.IgnoreWhitespace = true;
            xset.IgnoreComments = true;
            try
            {
                // FileShare.Read lets other readers open the file at the same time, but writers
                // are blocked while it is loaded.
                fstream = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.Read);
                xreader = XmlReader.Create(fstream, xset);
            }
            catch (Exception e)
            {
                Logger.Log("Error: " + e.Message);
                // Only the stream is released here, because the failure happened before a reader
                // existed.
                if (fstream != null) fstream.Dispose();
                return null;
            }
            // Load catches every exception from parsing, so execution always reaches the Dispose
            // below and the file handle is released.
            solution = Load(xreader);
            fstream?.Dispose();
            return solution;
        }
		/// <summary>
		/// Reads the solution from the given stream reader.
		/// </summary>
        internal ScheduleSolution Load(StreamReader filepath)
        {
            // Any failure while creating the reader or parsing is logged and turned into null.
            try
            {
                XmlReaderSettings xset = new XmlReaderSettings();
                xset.ConformanceLevel = ConformanceLevel.Fragment;
                xset.IgnoreWhitespace = true;
                xset.IgnoreComments = true;
                XmlReader xreader = XmlReader.Create(filepath, xset);
                ScheduleSolution sol = this.Read(xreader);
                return sol;
            }
            catch (Exception e)
            {
                Logger.Log("Error: " + e.Message);
                return null;
            }
        }

		
		/// <summary>
		/// Reads the solution directly from an xmlreader.
		/// Returns null if reading fails.
		/// </summary>
        internal ScheduleSolution Load(XmlReader xreader)
        {
            // Parse failures return null without being logged, unlike the StreamReader overload.
            try
            {
                ScheduleSolution solution = this.Read(xreader);
                return solution;
            }
            catch (Exception)
            {
                return null;
            }
        }

		/// <summary>
		/// Core - Method of the class passing the given XMLReader
		/// through the xml until the tag "Roster" is found.
		/// Inside "Roster" the method shifts on to the root-nodes containing the 
		/// xml-nodes "Assign" in order to parse the entire xml-file.
		/// 1 - "Roster" ,2 - "Employee" , 3 - "Assign"
		/// </summary>
		/// <param name="xreader">
		/// a XMLReader provided according to the way the xml-file is readout
		/// </param>
		/// <returns>
		/// the read solution
		/// </returns>
		private ScheduleSolution Read(XmlReader xreader)
        {
            string schedulingPeriodFile = null;
            string penalty = null;
            string dateTime = null;
            string dateFound = null;
            string foundBy = null;
            string system = null;
            string cpu = null;
            string algorithm = null;
            string cpuTime = null;
            // MoveToContent skips any declaration before the root, so ReadStartElement checks the
            // first real element and throws if it is not "Roster".
            xreader.MoveToContent();
            xreader.ReadStartElement(RootElementName);    // start "Roster"

            // The header elements are optional but must appear in exactly this order. Each check
            // only looks at the current node, so an element that appears out of order is never
            // read. The employee loop below then reaches it and fails on
            // ReadStartElement("Employee").
            if (xreader.Name.Equals("SchedulingPeriodFile", StringComparison.Ordinal))
            {
                schedulingPeriodFile = xreader.ReadElementContentAsString();
            }
            if (xreader.Name.Equals("Penalty", StringComparison.Ordinal))
            {
                penalty = xreader.ReadElementContentAsString();
            }
            if (xreader.Name.Equals("TimeStamp", StringComparison.Ordinal))
            {
                dateTime = xreader.ReadElementContentAsString();
            }
            if (xreader.Name.Equals("DateFound", StringComparison.Ordinal))
            {
                dateFound = xreader.ReadElementContentAsString();
            }
            if (xreader.Name.Equals("FoundBy", StringComparison.Ordinal))
            {
                foundBy = xreader.ReadElementContentAsString();
            }
            if (xreader.Name.Equals("System", StringComparison.Ordinal))
            {
                system = xreader.ReadElementContentAsString();
            }
            if (xreader.Name.Equals("CPU", StringComparison.Ordinal))
            {
                cpu = xreader.ReadElementContentAsString();
            }
            if (xreader.Name.Equals("Algorithm", StringComparison.Ordinal))
            {
                algorithm = xreader.ReadElementContentAsString();
            }
            if (xreader.Name.Equals("CpuTime", StringComparison.Ordinal))
            {
                cpuTime = xreader.ReadElementContentAsString();
            }

            this.readSolution = new ScheduleSolution(schedulingPeriodFile);
            readSolution.FoundBy = foundBy;
            readSolution.PeriodFile = penalty;
            readSolution.DateFound = dateTime;
            readSolution.CpuName = cpu;
            readSolution.Algorithm = algorithm;
            readSolution.Comment = dateFound;
            readSolution.CpuTime = cpuTime;
            readSolution.SystemName = system;

            // The loop ends at the closing Roster tag or at a Violations element, so anything
            // after Violations is never read.
            while (!xreader.Name.Equals(RootElementName, StringComparison.Ordinal) && !xreader.Name.Equals("Violations", StringComparison.Ordinal))  // start "Employee", lese den Employee mit id, solange wie nicht Ende der Lösung erreicht ist
            {
                // The ID is taken before the reader moves off the Employee start tag. It is null
                // if the attribute is absent.
                string employee = xreader.GetAttribute("ID");
                // A self-closing Employee has no assignments and no end tag, so a single Read
                // moves past it.
                if (xreader.IsEmptyElement)
                {
                    xreader.Read();
                }
                else
                {
                    xreader.ReadStartElement("Employee");
                    // The inner loop ends when the reader is on the Employee end tag, which
                    // ReadEndElement below then consumes.
                    while(!xreader.Name.Equals("Employee", StringComparison.Ordinal))
                    {
                        xreader.ReadStartElement("Assign") ; // "Assign"
                        // ReadElementContentAsString leaves the reader on the next sibling, so the
                        // day element must come first in each Assign.
                        int actDay = Int32.Parse(xreader.ReadElementContentAsString(), RosterParser.Culture);
                        bool shiftBlock = false;
                        // The reader is already on the Shift element here, so "type" is read from
                        // Shift. If it is missing, the value counts as a single shift.
                        string type = xreader.GetAttribute("type");
                        if (type != null) { shiftBlock = type.Equals("shiftBlock", StringComparison.Ordinal); }

                        // This throws unless the element is named "Shift" in the empty namespace.
                        string shiftString = xreader.ReadElementContentAsString("Shift", "");
                        // This closes Assign, so an Assign may hold only the day and Shift
                        // elements.
                        xreader.ReadEndElement();
                        ShiftAssignment a = new ShiftAssignment(actDay, employee, shiftString, shiftBlock);
                        readSolution.AddShift(a);

                    }
                    xreader.ReadEndElement();  // "Employee"
                }
            }
            return readSolution;
        }
    }
}
