/*
 * Holds an int fixed at construction and hands it out as an object through IParamValue.
 */
namespace ValroTo.Utils
{
    public class IntParamValue : IParamValue
    {
        private int value;

        public IntParamValue(int value)
        {
            this.value = value;
        }

        public object GetValue()
        {
            // Each call boxes the stored int into a new object.
            return this.value;
        }
    }
}
