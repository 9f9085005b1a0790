/*
 * Exception with only a parameterless constructor, adding no data of its own.
 */
using System;

namespace RenvaTec
{
    public class XmlSignException : Exception
    {
        public XmlSignException() { }
    }
}
