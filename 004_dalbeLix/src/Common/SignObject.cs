/*
 * Plain request and response shapes for signing hashes, PDF, Office and XML content. Every request
 * names serinumber, and the file requests add filePath and dataFile. The responses carry a status
 * code, a message and their data: a list of HashInfo for hashes, a string for PDF.
 */
using System.Collections.Generic;
using dalbeLix.Dto;

namespace dalbeLix.Common
{
    public class SignHashRequest
    {
        public string serinumber { get; set; }
        public List<HashInfo> hash { get; set; }
    }
    public class SignHashResponse
    {
        public int status { get; set; }
        public string message { get; set; }
        public List<HashInfo> data { get; set; }
    }
    public class SignPdfRequest
    {
        public string serinumber { get; set; }
        public string filePath { get; set; }
        public string dataFile { get; set; }
        public List<SignatureInfo> sig { get; set; }
    }
    public class SignPdfResponse
    {
        public int status { get; set; }
        public string message { get; set; }
        public string data { get; set; }
    }
    public class SignOfficeRequest
    {
        public string serinumber { get; set; }
        public string filePath { get; set; }
        public string dataFile { get; set; }
    }
    public class SignXmlRequest
    {
        public string serinumber { get; set; }
        public string cks { get; set; }
        public List<string> dataBV { get; set; }
        public string filePath { get; set; }
        public string dataFile { get; set; }
    }
}
