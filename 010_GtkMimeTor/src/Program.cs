/*
 * Chooses what the process does from its executable name and arguments. Run as "Instalar", it
 * copies itself and icono.png into ~/MimeTor, writes a desktop entry to the desktop and the
 * applications folder, and registers it as the mimetor: URL handler. With "/dumpdf" it renders
 * each page of a PDF to image files for AppUtils.DumpPdfToJpg. With exactly one other argument it
 * decodes the Base64 parameter of a mimetor: link and shows two of its values. Otherwise it opens
 * the main window and runs the GTK loop.
 */
using System;
using System.IO;
using System.IO.Compression;
using Gdk;
using Gtk;
using System.Diagnostics;
using BitMiracle;
using BitMiracle.Docotic;
using BitMiracle.Docotic.Pdf;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security;


class Program
{
    static void Main(string[] args)
    {             
        // When the binary is run under the name "Instalar", it installs itself: it copies itself
        // into ~/MimeTor and registers a desktop entry for mimetor: links.
        if(Process.GetCurrentProcess().MainModule.ModuleName == "Instalar"){

            string homeDir = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            string desktopDir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            string appDir = Path.Combine(homeDir, ".local", "share", "applications");
            Directory.CreateDirectory(appDir);

            // %u makes the desktop environment pass the clicked mimetor: URL as the single
            // argument, which the args.Length == 1 branch below handles.
            string desktopContent = $"[Desktop Entry]\r\nVersion=1.0\r\nName=Software de Firma Digital Institucional\r\nX-Vendor=OTI\r\nType=Application\r\nGenericName=Start Application\r\nComment=Firma digital en Linux\r\nIcon={homeDir}/MimeTor/icono.png\r\nExec={homeDir}/MimeTor/MimeTor %u\r\nMimeType=x-scheme-handler/mimetor;\r\n";
            
            string desktopFileName = "mimetor.desktop";
            string desktopPath = Path.Combine(desktopDir, desktopFileName);
            string appPath = Path.Combine(appDir, desktopFileName);

            File.WriteAllText(desktopPath, desktopContent);
            File.WriteAllText(appPath, desktopContent);

            string dirInstall = homeDir+"/MimeTor";
            Directory.CreateDirectory(dirInstall);
            // Copies from the current directory, so the installer must be started from the folder
            // holding "Instalar" and icono.png.
            File.Copy("Instalar",dirInstall+"/MimeTor",true);
            File.Copy("icono.png",dirInstall+"/icono.png",true); 

            // Makes the desktop entry the default handler, so mimetor: links start the installed
            // copy.
            RunBashCommand("xdg-mime default mimetor.desktop x-scheme-handler/mimetor");
            Console.WriteLine( desktopContent );
            Console.WriteLine( "" );
            Console.WriteLine( desktopPath);      
            Console.WriteLine( appPath );
            Console.WriteLine( "" );
            Console.WriteLine( "MimeTor v.1.0 [Gtk#] fue Instalado" );
            return;                 
        }
        
        // args[1] is the PDF path and args[2] the base name. Page i is saved as base.i, which
        // AppUtils.LoadTmpJpg reads back in order.
        if (args.Length > 0 && args[0] == "/dumpdf")//PDF2Jpg
        {   
            Application.Init();
            const string VISOR_KEY_FILE = "visor.key";
            const string VISOR_KEY_URL = "https://downloads.example/recursos/bin/visor.key";
            PdfDocument pdf;
            try{
                // The key file is created if it is absent, and its trimmed text is registered with
                // the PDF library before the document is opened.
                if (!File.Exists(VISOR_KEY_FILE))
                {
                    File.WriteAllText(VISOR_KEY_FILE, "ABCDE");
                }
                LicenseManager.AddLicenseData(
                     File.ReadAllText(VISOR_KEY_FILE).Trim()                         
                    );
                pdf = new PdfDocument(args[1]);                                        
            }catch(InvalidOperationException){ 
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        string respLicence = client.GetStringAsync(VISOR_KEY_URL).Result;
                        File.WriteAllText(VISOR_KEY_FILE, respLicence);
                        LicenseManager.AddLicenseData(respLicence);
                        pdf = new PdfDocument(args[1]);                                        
                    }
                }
                catch (Exception)
                {                        
                    throw;
                }                        
            }
            PdfDrawOptions drawOptions = PdfDrawOptions.Create();
            drawOptions.BackgroundColor = new PdfRgbColor(255, 255, 255);
            // 95 dots per inch in both directions, on a white background, set the pixel size of
            // every page image.
            drawOptions.HorizontalResolution = 95;
            drawOptions.VerticalResolution = 95;
            string jpgTmp = args[2];
            
            for (int i = 0; i < pdf.Pages.Count; i++)
                pdf.Pages[i].Save(jpgTmp + "." + i, drawOptions);
            return;
        }
        if (args.Length > 0 && args[0] == "/winstall")
        {
            return;
        }
        if (args.Length > 0 && args[0] == "/linstall")
        {
            return;
        }            
        Application.Init();
    
        
        // For "mimetor:" followed by the Base64 of "arg1=a&arg3=b", the text after the colon is
        // decoded and "a" and "b" are shown. Without a colon the decoded text is empty and both
        // lookups give null.
        if (args.Length == 1)
        {
            string argb64   = AppUtils.GetArgParam(args);
            string arg =  AppUtils.Base64Decode(argb64) ;
            string arg3     = AppUtils.GetSubParam(arg, "arg3");
            AppUtils.MsgBox(AppUtils.GetSubParam(arg, "arg1"),"arg1");
            AppUtils.MsgBox(arg3,"arg3");
        }
        else{     
            try{
                var app = new GtkMimeTor.MainForm();            
                Application.Run();
            }catch(Exception ex){
                AppUtils.MsgBox("Error: "+ex.Message,"DEBUGGING" );
            }
        }            
    }

    /// <summary>
    /// Runs the command through bash -c after escaping double quotes, and waits for it to end.
    /// Output is redirected and not read.
    /// </summary>
    static void RunBashCommand(string command)
    {
        string escapedCommand = command.Replace("\"", "\\\"");
        var process = new Process()
        {
            StartInfo = new ProcessStartInfo
            {
                FileName = "/bin/bash",
                Arguments = $"-c \"{escapedCommand}\"",
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            }
        };
        process.Start();
        process.WaitForExit();
    }

}
