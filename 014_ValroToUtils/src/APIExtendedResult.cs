/*
 * Carries the outcome of an API call as two codes, one generic and one specific, plus free error
 * text and a string map of extra values. A result counts as a success only when both codes are
 * RV_SUCCESS, and SetSuccess sets both in one step. APIResultHelper builds filled-in instances for
 * error paths.
 */
using System;
using System.Collections.Generic;

namespace ValroTo.Utils
{
    public class APIExtendedResultValues 
    {
        /// <summary>
        /// Key name meant for an entry in Values; nothing in this file reads or writes it.
        /// </summary>
        public static String SIGRESULT = "SIGRESULT";
    }

    public class APIExtendedResult 
    {

        /// <summary>
        /// Starts empty rather than null, so callers can add entries to a new result without
        /// creating the map first.
        /// </summary>
        public Dictionary<String, String> Values { get; set; } = new Dictionary<string, string>();

        public ErrorCodes.GENERIC_CODE GenericCode { get; set; }
        public ErrorCodes.SPECIFIC_CODES SpecificCode { get; set; }
        public String ErrorExtendedInformation { get; set; }

        public void SetSuccess()
        {
            GenericCode = ErrorCodes.GENERIC_CODE.RV_SUCCESS;
            SpecificCode = ErrorCodes.SPECIFIC_CODES.RV_SUCCESS;
        }


        /// <summary>
        /// Both codes must match, so a result with only one of them set to RV_SUCCESS still reports
        /// failure.
        /// </summary>
        public Boolean IsSuccess()
        {
            if (GenericCode == ErrorCodes.GENERIC_CODE.RV_SUCCESS && SpecificCode == ErrorCodes.SPECIFIC_CODES.RV_SUCCESS)
                return true;
            return false;
        }

        public override string ToString()
        {
            return
                "API Extended Result: " +
                "[Generic Code=" +
                GenericCode.ToString() +
                "]," +
                "[Specific Code: " + 
                 SpecificCode.ToString() +
                "]," +
                "[Description=" +
                ErrorExtendedInformation +
                "]";
        }
    }


    public static class APIResultHelper
    {
        /// <summary>
        /// Sets both codes to GENERAL_ERROR and keeps the caller's text as the description.
        /// </summary>
        public static APIExtendedResult GetGeneralErrorResult(String info)
        {
            return new APIExtendedResult
            {
                GenericCode = ErrorCodes.GENERIC_CODE.GENERAL_ERROR,
                SpecificCode = ErrorCodes.SPECIFIC_CODES.GENERAL_ERROR,
                ErrorExtendedInformation = info
            };
        }

        public static APIExtendedResult Instanciate(ErrorCodes.GENERIC_CODE gCode, ErrorCodes.SPECIFIC_CODES sCode, String info)
        {
            return new APIExtendedResult
            {
                GenericCode = gCode,
                SpecificCode = sCode,
                ErrorExtendedInformation = info
            };
        }
    }
}
