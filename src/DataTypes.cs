using System;

namespace ClassPoints.Wpf
{
    public class Student
    {
        public int Seat;
        /// <summary>
        /// Name and Gender start as empty strings, so reading them before assignment gives ""
        /// rather than null.
        /// </summary>
        public string Name = "";
        public string Gender = "";
    }

    public class Record
    {
        public int Id;
        public DateTime Time;
        public int Seat;
        public string Name = "";
        public string Type = "";
        public string Item = "";
        public double Value;
        public string Mult = "";
        public string Note = "";
    }

    public class Reason
    {
        /// <summary>
        /// Unlike Student and Record, these string fields have no initializer and stay null until
        /// set.
        /// </summary>
        public string Group;
        public string Name;
        public double Value;
        public bool Variable;
        public bool IsAdd;
        public string Hint;
    }
}
