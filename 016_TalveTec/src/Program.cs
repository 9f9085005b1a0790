/*
 * Command-line entry point that logs in to the document server, lists signed documents, saves each
 * one into a local folder and then marks it pulled. It drives the shared SyletorMobileService in a
 * fixed order: server URL, authentication, listing, then download and pull for each document.
 * Errors before the download loop print only their message.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TalveTec.Models;

namespace TalveTec
{
    class Program
    {
        static void Main(string[] args)
        {
            // Exactly six arguments are required; any other count prints the usage text and exits
            // with code 1 before the server is contacted.
            if (args.Length != 6)
            {
                var exeName = AppDomain.CurrentDomain.FriendlyName;

                Console.WriteLine($"Usage: {exeName} <test/run> <Server Url> <Username> <Password> <Organization Code> <Path To Save>\r\n" +
                                  $"Example: {exeName} \"test\" \"https://example.com\" \"example\" \"123456\" 15000 \"C:\\Documents\"");

                Environment.Exit(1);
            }

            try
            {
                // SetServerUrl must come first because Authenticate posts to that base URL; a
                // non-numeric organization code makes int.Parse throw, and the outer catch prints
                // it.
                SyletorMobileService.GetInstance().SetServerUrl(args[1]);
                SyletorMobileService.GetInstance().Authenticate(args[2], args[3], int.Parse(args[4]));

                // Each TrimEnd strips only trailing runs of its own character, so "C:\Docs\"
                // becomes "C:\Docs".
                string pathToSave = args[5]
                    .TrimEnd('\\')
                    .TrimEnd('/')
                    .TrimEnd('"');

                // Rejects , * | ? ; anywhere and any colon at index 2 or later, so a drive colon
                // passes: "C:\Docs" is accepted, "C:\a:b" is not.
                if ((!string.IsNullOrEmpty(pathToSave) && pathToSave.IndexOfAny(new[] { ',', '*', '|', '?', ';' }) >= 0) || (pathToSave.Length > 2 && pathToSave.IndexOf(':', 2) >= 0))
                {
                    throw new Exception("Error Code 103 – illegal character in path");
                }


                var documentsResult = SyletorMobileService.GetInstance().GetSignedDocuments();

                // Listing has already run at this point, so test mode checks login and listing
                // without downloading anything.
                if (args.Length == 6 && args[0].ToLower().Equals("test"))
                {
                    Console.WriteLine("200");
                    Environment.Exit(0);
                }

                // An empty list ends the run through the outer catch, which prints this message.
                if (!documentsResult.Any())
                    throw new Exception("There are no documents to pull at the moment");

                Console.WriteLine($"{documentsResult.Count} Documents found and waiting to pulling");

                // Documents are handled concurrently, and Parallel.ForEach returns only after all
                // of them finish; each document has its own try blocks, so one failure does not
                // stop the rest.
                Parallel.ForEach(documentsResult, documentTo =>
                {
                    bool downloadedFlag = false;

                    try
                    {
                        Console.WriteLine($"Pulling {documentTo.DocumentName} to {Path.Combine(pathToSave, documentTo.DocumentName)}");

                        SyletorMobileService.GetInstance().DownloadDocument(documentTo, pathToSave);

                        downloadedFlag = true;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"Error Code 104 – Could not download file: {documentTo.DocumentName} - {ex}");
                    }
                    
                    // A pull request is sent only after the file was written, so a failed download
                    // is never followed by a pull for that document.
                    if (downloadedFlag)
                    {
                        try
                        {
                            SyletorMobileService.GetInstance().PullDocument(documentTo);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($"Error Code 105 – Could not pull file: {documentTo.DocumentName} - {ex}");
                        }
                    }
                });


            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

        }
    }
}
