using System.Runtime.Serialization;

namespace RenvaTec
{
    /// <summary>
    /// a list of the types that can be used in the <see cref="AcroFieldData"/> structure.
    /// </summary>
    [DataContract]
    public enum AcroFormFieldType
    {
        /// <summary>A text field.</summary>
        [EnumMember]
        Text = 1
    }

    /// <summary>
    /// A simple structure to store form field data.<br/>
    /// <b>Not the best way to do it</b>
    /// </summary>
    [DataContract]
    public class AcroFieldData
    {
        /// <summary>
        /// Text is the only defined member and has the value 1, so a default (0) value is not a
        /// named field type.
        /// </summary>
        [DataMember]
        public AcroFormFieldType FieldType { get; set; }

        /// <summary>
        /// Name of the form field to create, or of the existing field whose value is set.
        /// </summary>
        [DataMember]
        public string FieldName { get; set; }

        /// <summary>
        /// Value written into the field.
        /// </summary>
        [DataMember]
        public string FieldValue { get; set; }

        /// <summary>
        /// Page number for the field.
        /// </summary>
        [DataMember]
        public int Page { get; set; }

        /// <summary>
        /// Position and size of the field; how Top is read depends on the zeroPointTop flag passed
        /// to AddFormFields.
        /// </summary>
        [DataMember]
        public int Left { get; set; }

        [DataMember]
        public int Top { get; set; }

        [DataMember]
        public int Width { get; set; }

        [DataMember]
        public int Height { get; set; }

        
    }
}
