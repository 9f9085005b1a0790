using System;

namespace RenvaTec
{
    /// <summary>
    /// Object which has info of a slot
    /// </summary>
    public class SLOT_DATA
    {
        /// <summary>
        /// Slot ID to identify
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Slot Name/Label
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Overriden..returns string with slot id and label 
        /// </summary>
        public override string ToString()
        {
            // The interpolated string is already fully formatted before string.Format sees it, so
            // a brace inside Label would be read as a format item and could throw.
            return string.Format($"ID: {Id}, Label: {Label}");
        }
    }
}
