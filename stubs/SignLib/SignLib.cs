// Stand-in for the root namespace of SignLib, the commercial PDF and CAdES signing library (it can't be had):
// the hash algorithm enum, the timestamp server setting and the licence error of the licensed operations.
using System;

namespace SignLib
{
    public enum HashAlgorithm
    {
        SHA256
    }

    public class TimeStampingSettings
    {
        public Uri ServerUrl { get; set; }
    }

    static class SerialNumber
    {
        /// <summary>
        /// The licence error of the licensed operations (signing, CAdES verification): no serial number is
        /// valid, so they throw it for every one.
        /// </summary>
        internal static Exception NotValid(string serialNumber)
        {
            return new Exception("The serial number is not valid.");
        }
    }
}
