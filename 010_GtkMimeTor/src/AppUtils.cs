/*
 * Collects static helpers shared by the dialogs and the entry point: embedded resources looked up
 * under the "GtkMimeTor.res." prefix, modal message, file and folder dialogs, UTF-8 Base64
 * conversion, parsing of the single command-line argument, and rendering a PDF to page images.
 * DumpPdfToJpg and LoadTmpJpg work as a pair. The first runs a child process that writes one image
 * per page beside a temporary base name, and the second reads those numbered files back in order.
 */
using System;
using System.Reflection;
using System.Text;
using System.Diagnostics;
using Gdk;
using Gtk;
using System.IO;
static class AppUtils
{
    /// <summary>
    /// Starts this same executable in /dumpdf mode to render pages to pngFile + ".0", ".1" and so
    /// on, and returns once that child has ended.
    /// </summary>
    public static string DumpPdfToJpg(string pdfFile)
    {        
        // GetTempFileName creates an empty file to reserve a unique base name. The child writes
        // base.0, base.1 and so on beside it, and the empty file is deleted afterwards because
        // only its name is needed.
        string pngFile = Path.GetTempFileName();
        string binpath = Process.GetCurrentProcess().MainModule.FileName;
        Process.Start(new ProcessStartInfo()
        {
          FileName = binpath,
          Arguments = $"\"{Assembly.GetExecutingAssembly().Location}\" /dumpdf \"{pdfFile}\" \"{pngFile}\"",
          
          UseShellExecute = false
        }).WaitForExit();
        try{
           File.Delete(pngFile);
        }
        catch {}

        return(pngFile);
    }


    /// <summary>
    /// Counts every file named jpgTmpFile plus any extension, then loads base.0 up to
    /// base.(count-1). The page files must therefore be numbered from 0 without gaps; for 3 matches
    /// it loads .0, .1 and .2.
    /// </summary>
    public static Pixbuf[] LoadTmpJpg(string jpgTmpFile)
    {        
        string dir = Path.GetDirectoryName(jpgTmpFile);
        Pixbuf[] pages;        
        string name = Path.GetFileName(jpgTmpFile);
        string[] jpgs = Directory.GetFiles(dir, name  + ".*");
        
        pages = new Pixbuf[jpgs.Length];
        for (int x=0; x < jpgs.Length; x++)
        {
           pages[x] = new Pixbuf(jpgTmpFile + "." + x);           
        }
        return(pages);
    }

    
    /// <summary>
    /// Returns null rather than throwing when no resource of that name is embedded.
    /// </summary>
    public static Pixbuf LoadRes(string res)
    {
        Assembly assembly = Assembly.GetExecutingAssembly();
        var resName = "GtkMimeTor.res." + res;
        using (Stream stream = assembly.GetManifestResourceStream(resName))
        {
            if (stream != null)
            {
                return new Pixbuf(stream);
            }
        }
        return(null);
    }

        public static byte[] Res2Byte(string res)
        {
             
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var resName = "GtkMimeTor.res."+res;
            using (Stream stream = assembly.GetManifestResourceStream(resName))
            {
                if (stream == null)
                    throw new FileNotFoundException($"Recurso no encontrado: {res}");

                // Read may return fewer bytes than asked, so the loop continues until the buffer
                // is full or the stream reports its end with 0.
                byte[] buffer = new byte[stream.Length];
                int bytesRead = 0;
                while (bytesRead < buffer.Length)
                {
                    int read = stream.Read(buffer, bytesRead, buffer.Length - bytesRead);
                    if (read == 0) break;
                    bytesRead += read;
                }
                return buffer;
            }
        }


    public static int MsgBox( String message , String title = "DEBUGGING")
    {
        return(MsgBox(null, message, title,ButtonsType.Ok));
    } 
              
    /// <summary>
    /// Runs the dialog modally and returns its response id as an int. If Run throws, the result is
    /// the Cancel id, and the dialog is destroyed in both cases.
    /// </summary>
    public static int MsgBox(Gtk.Window parent, string message, string title, ButtonsType buttons, MessageType messageType = MessageType.Info)
    {
        var dialog = new MessageDialog(parent, DialogFlags.DestroyWithParent, messageType, buttons, message);
        dialog.Title = title;
        dialog.SetPosition(Gtk.WindowPosition.Center);
        int result;
        try
        {
            result = dialog.Run();
        }
        catch (Exception ex)
        {
            result = (int)Gtk.ResponseType.Cancel;
        }
        dialog.Destroy();
        return result;
    }

    /// <summary>
    /// Returns the text after the first ':' in args[0], for example "mimetor:abc" gives "abc", or
    /// null if there is no colon. It throws on an empty array.
    /// </summary>
    public static string GetArgParam(String[] args)
    {
        string Arg1 = args[0];
        int index = Arg1.IndexOf(':');
        if(index == -1)return(null);
        return(Arg1.Substring(index+1));
    }

    /// <summary>
    /// Looks up a key in a query-like string: "arg1=x&amp;arg3=y" with "arg3" gives "y". Keys and
    /// values are trimmed, the first match wins and parts without '=' are skipped. Splitting stops
    /// at the first '=', so "k=a=b" yields "a=b". Gives null when nothing matches or either input
    /// is empty.
    /// </summary>
    public static string GetSubParam(string arg, string paramName)
    {   
        if (string.IsNullOrEmpty(arg) || string.IsNullOrEmpty(paramName))
            return null;

        var parts = arg.Split('&');
        foreach (var item in parts)
        {
            var kv = item.Split(new[] { '=' }, 2);
            if (kv.Length == 2)
            {
                var key = kv[0].Trim();
                var value = kv[1].Trim();
                
                if (key == paramName)
                    return value;
            }
        }
        return null;
    }

    
    /// <summary>
    /// Returns the chosen folder, or null for any response other than Accept.
    /// </summary>
    public static string DirectoryDialog(string title = "Seleccione directorio")
    {
        string selectedDirectory = null;

        var dialog = new FileChooserDialog(
            title,
            null,
            FileChooserAction.SelectFolder,
            "Cancelar", ResponseType.Cancel,
            "Abrir", ResponseType.Accept
        );

        int response = dialog.Run();
        if (response == (int)ResponseType.Accept)            
            selectedDirectory = dialog.Filename;
        
        dialog.Destroy();

        return selectedDirectory;
    }    

    public static string FileDialog(string title = "Seleccione archivo PDF", string filtro = "*.pdf")
    {
        string selectedFile = null;

        var dialog = new FileChooserDialog(
            title,
            null,
            FileChooserAction.Open,
            "Cancelar", ResponseType.Cancel,
            "Abrir", ResponseType.Accept
        );

        var filter = new FileFilter();
        filter.Name = "Archivos PDF";
        filter.AddPattern("*.pdf");
        dialog.AddFilter(filter);

        // Returns null unless the user accepts a file.
        if (dialog.Run() == (int)ResponseType.Accept)
            selectedFile = dialog.Filename;
        
        dialog.Destroy();

        return selectedFile;
    }    

  public static string Base64Decode(string strB64)
  {    
    if (string.IsNullOrEmpty(strB64)) return string.Empty;
    byte[] data = Convert.FromBase64String(strB64); //throws if data isn't valid base64
    return Encoding.UTF8.GetString(data); //don't use Encoding.Unicode
  }

  public static string Base64Encode(string regStr)
  {
    if (string.IsNullOrEmpty(regStr)) return string.Empty;
    return(Convert.ToBase64String(Encoding.UTF8.GetBytes(regStr))); 
  }


}
