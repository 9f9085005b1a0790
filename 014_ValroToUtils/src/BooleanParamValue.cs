/*
 * Wraps a Boolean so it can be passed wherever an IParamValue is expected; GetValue returns it
 * boxed as an object.
 */
using System;
using System.Security.Principal;

namespace ValroTo.Utils
{
    /***
     * Simple Param Value for Boolean implementation
     *
     **/
    public class BooleanParamValue : IParamValue
    {
        private Boolean value;

        public BooleanParamValue(Boolean value)
        {
            this.value = value;
        }

        public Object GetValue()
        {
            return this.value;
        }
    }
}
