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
            return $"ID: {Id}, Label: {Label}";
        }
    }
}
