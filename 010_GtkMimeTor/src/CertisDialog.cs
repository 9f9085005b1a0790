/*
 * Lets the user choose a signing certificate, either from the current user's personal store or
 * from a PFX/P12 file, and leaves it in the public X509Cert2 field. The constructor builds a
 * three-column ListStore. ListarCertificados then clears it and adds each signing-capable
 * certificate both as a row and to ListCerts, so a row's index is also its index in ListCerts.
 * Selection changes read that index; expired rows cannot be taken and RenderCell draws them grey.
 * Every response destroys the dialog, so callers read X509Cert2 after Run returns.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using Gdk;
using Gtk;
using SignLib;
using SignLib.Certificates;
using SignLib.Pdf;

namespace GtkMimeTor
{
    public class CertisDialog : Dialog
    {
        Gtk.Window parent;
        Button btnAceptar ;
        ListStore store ;
        TreeView tree;
        /// <summary>
        /// Holds the listed certificates in row order; OnSelectionChanged relies on this to map a
        /// selected row to its certificate.
        /// </summary>
        List<X509Certificate2> ListCerts = new List<X509Certificate2>();

        /// <summary>
        /// Stays null until an unexpired row is selected or a PFX loads, and selecting an expired
        /// row resets it to null.
        /// </summary>
        public X509Certificate2 X509Cert2 ; 
        public CertisDialog(Gtk.Window parent) : base("Lista de Certificados", null, DialogFlags.Modal)
        {
            this.parent = parent;
            SetDefaultSize(400, 250);
            SetPosition(WindowPosition.Center);
            
            // Column 0 is the Pango markup for the text cell, column 1 marks the certificate as
            // unexpired, and column 2 holds the status icon.
            store = new ListStore(typeof(string),typeof(bool),typeof(Pixbuf));
            
            Pixbuf okIconPixbuf = AppUtils.LoadRes("certa.png");
            Pixbuf xIconPixbuf = AppUtils.LoadRes("certb.png");
            
            // These two rows are removed by the Clear in ListarCertificados before the real
            // certificates are added, so rows and ListCerts stay aligned.
            store.AppendValues("<span size='10100'>Juan Ramirez Lizo de Pondes</span>\n<span size='9000'>ECEP Reniec</span>\n<span size='8000'>Vencimiento: 01/01/1990</span>", true, okIconPixbuf);            
            store.AppendValues("<span size='10100'>Luis Queterrasco</span>\n<span size='9000'>CA Llama PE</span>\n<span size='8000'>Vencimiento: 20/12/1992</span>", false, xIconPixbuf);
            
            tree = new TreeView(store);
                        
            var col1 = new TreeViewColumn();
            
            var cell = new Gtk.CellRendererPixbuf();            
            col1.PackStart(cell, false);
            col1.AddAttribute(cell, "pixbuf", 2);
            col1.Title = "#";
            tree.AppendColumn(col1);

            var col2 = new TreeViewColumn();
            var cellText = new CellRendererText();            
            cellText.WrapMode = Pango.WrapMode.WordChar;
            cellText.WrapWidth = 320;
            col2.PackStart(cellText, true);           
            col2.AddAttribute(cellText, "markup", 0);
            // The cell data function runs for each row and sets the colour and style from column
            // 1.
            col2.SetCellDataFunc(cellText, RenderCell);
            col2.Title = "Certificado";
            tree.AppendColumn(col2);
            ContentArea.PackStart(tree, true, true, 8);
            tree.ShowAll();

            //Widgets

            var btnSearch = new Button("...");
            btnSearch.TooltipMarkup = "<span font='8.5'> Buscar .PFX ó .P12 </span>";            
            btnSearch.Halign = Align.Start;
            btnSearch.Clicked += OnLoadPfx;

            var alignSpacer = new Box(Orientation.Horizontal, 1) { Hexpand = true };

            var btnCancel = new Button("Cancelar");
            btnCancel.Halign = Align.End;
            btnCancel.Clicked += (s, e) => Respond(ResponseType.Cancel);

            btnAceptar = new Button("Aceptar");
            // Stays disabled unless ListarCertificados finds at least one unexpired signing
            // certificate. The PFX button can still end the dialog with Ok.
            btnAceptar.Sensitive = false;
            btnAceptar.Halign = Align.End;
            btnAceptar.Clicked += (s, e) => Respond(ResponseType.Ok);

            var buttonBox = new Box(Orientation.Horizontal, 12);
            buttonBox.Halign = Align.Fill;
            buttonBox.Hexpand = true;
            buttonBox.PackStart(btnSearch, false, false, 0);
            buttonBox.PackStart(alignSpacer, true, true, 0);            
            buttonBox.PackStart(btnCancel, false, false, 0);
            buttonBox.PackStart(btnAceptar, false, false, 0);
            
            ContentArea.PackEnd(buttonBox, false, false, 0);
            buttonBox.ShowAll();

            tree.Selection.Changed += OnSelectionChanged;
            
            // Destroys the dialog on every response, including those the buttons send through
            // Respond.
            Response += (o, args) =>
            {
                this.Destroy();
            };

            ListarCertificados(okIconPixbuf, xIconPixbuf);
         }

        /// <summary>
        /// Only a Cancel response returns early; any other response goes on to load the file named
        /// in the PFX dialog. On success the certificate is stored and the dialog answers Ok. If
        /// loading throws, the message is shown and this dialog stays open.
        /// </summary>
        void OnLoadPfx(object sender, EventArgs e)
        {
            // Siempre mostrar tu propio diálogo personalizado
            var dlg = new PfxDialog(this);
            int resp = dlg.Run();
            if (resp == (int)ResponseType.Cancel)
            {
                return;
            }
            try
            {
                X509Cert2 = DigitalCertificate.LoadCertificate(dlg.PfxFile, dlg.PfxPass);
                this.Respond(ResponseType.Ok);
            }
            catch (Exception x)
            {
                AppUtils.MsgBox("Password incorrecto : "+x.Message,"LxSigner");                
            }
        }

       void OnSelectionChanged(object sender, EventArgs e)
        {
            var selection = (TreeSelection)sender;
            if (selection.GetSelected(out TreeIter iter))
            {
                // Rows for expired certificates are unselected straight away and not taken; an
                // earlier choice is dropped with them.
                bool valido = (bool)store.GetValue(iter, 1);
                if (!valido)
                {
                    X509Cert2 = null;
                    selection.UnselectIter(iter);
                    return;
                }

                var path = store.GetPath(iter);
                // The list is flat, so the first index is the row number, which matches the
                // certificate's position in ListCerts.
                int index = path.Indices[0];

                if (index >= 0 && index < ListCerts.Count)
                {
                    X509Cert2 = ListCerts[index];
                    this.Title = "Certificado seleccionado, presione Aceptar";
                }
            }
        }                    
        
        void RenderCell(TreeViewColumn column, CellRenderer cell, ITreeModel model, TreeIter iter)
        {
            bool isEnabled = (bool)model.GetValue(iter, 1);
            var textCell = (Gtk.CellRendererText)cell;

            if (!isEnabled)
            {
                textCell.Foreground = "gray";
                textCell.Style = Pango.Style.Italic;
            }
            else
            {
                textCell.Foreground = null; // color por defecto
                textCell.Style = Pango.Style.Normal;
            }
        }
      
        void ListarCertificados(Pixbuf icoOk, Pixbuf icoNo)
        {   
                    
            // Opens the current user's personal store read-only and closes it after the loop.
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            this.store.Clear(); // limpia antes de volver a llenar
            
            foreach (X509Certificate2 cert in store.Certificates)
            {
                if (Is4Signature(cert))
                {                    
                    DateTime expirationDate = cert.NotAfter;
                    DateTime currentDate = DateTime.Now;
                    
                    // Compares against local time. A certificate whose NotAfter has passed is
                    // still listed, but marked invalid with the second icon.
                    if (expirationDate > currentDate)
                    {
                       // Subject and issuer are escaped because they go into Pango markup, where
                       // characters such as & or < would break parsing.
                       this.store.AppendValues($"<span size='9000'>{GLib.Markup.EscapeText(cert.GetNameInfo(X509NameType.SimpleName, false))}</span>\n<span size='8200'>{GLib.Markup.EscapeText(cert.Issuer)}</span>\n<span size='8000'>Fecha de vencimiento: {cert.GetExpirationDateString()} </span>", true, icoOk);                        
                       btnAceptar.Sensitive = true;                       
                    } 
                    else
                    {
                        this.store.AppendValues($"<span size='9000'>{GLib.Markup.EscapeText(cert.GetNameInfo(X509NameType.SimpleName, false))}</span>\n<span size='8200'>{GLib.Markup.EscapeText(cert.Issuer)} </span>\n<span size='8000'>Fecha de vencimiento: {cert.GetExpirationDateString()} </span>", false, icoNo);
                    }
                    ListCerts.Add(cert);
                }
            }
            store.Close();           
        }
        
        /// <summary>
        /// A certificate qualifies only when it has a private key and a Key Usage extension with
        /// the NonRepudiation bit. One without that extension is rejected.
        /// </summary>
        bool Is4Signature(X509Certificate2 certif)
        {
            
            if (certif.HasPrivateKey)
            {                
                foreach (var extension in certif.Extensions)
                {
                    
                    if (extension.Oid.Value == "2.5.29.15")
                    { // Oid.Value "2.5.29.15" es Key Usage                      
                        var keyUsageExt = (X509KeyUsageExtension)extension;                        
                        if ((keyUsageExt.KeyUsages & X509KeyUsageFlags.NonRepudiation) != 0)
                        {                            
                            return true;  // need NonRepudiation
                        }
                    }
                }
            }
            return false;
        } 

        

    }

          
}
