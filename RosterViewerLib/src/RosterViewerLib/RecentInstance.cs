/*
 * Holds a recently opened file name with one of three instance kinds; equality compares file names
 * only and ignores the kind.
 */
using System;

namespace RosterViewerLib
{
    public class RecentInstance
    {
        public enum InstanceType
        {
            AutoRoster,
            ShiftSolver,
            ScheduleSolver
        }
        public string FileName;
        public InstanceType Type;
        public RecentInstance(string fileName, InstanceType instanceType)
        {
            FileName = fileName;
            Type = instanceType;
        }

        public RecentInstance()
        {
            
        }
        public bool IsEqualTo(RecentInstance other)
        {
            // A null other throws NullReferenceException, and string == compares ordinally, so
            // names differing only in letter case count as different.
            return other.FileName == FileName;   
        }
    }
}
