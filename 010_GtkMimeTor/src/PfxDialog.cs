using System;
using Gtk;

namespace GtkMimeTor
{
    /// <summary>
    /// Chooses a .pfx or .p12 file and asks for its password; read PfxFile and PfxPass after Run.
    /// </summary>
    public class PfxDialog : FileChooserDialog
    {
        Entry txtPass;

        public string PfxFile { get { return Filename; } }
        public string PfxPass { get { return txtPass.Text; } }

        public PfxDialog(Gtk.Window parent) : base("Buscar .PFX ó .P12", parent, FileChooserAction.Open,
            "Cancelar", ResponseType.Cancel, "Aceptar", ResponseType.Ok)
        {
            var filter = new FileFilter();
            filter.Name = "Certificados .PFX ó .P12";
            filter.AddPattern("*.pfx");
            filter.AddPattern("*.p12");
            AddFilter(filter);

            txtPass = new Entry();
            txtPass.Visibility = false;
            txtPass.ActivatesDefault = true;
            var passBox = new Box(Orientation.Horizontal, 6);
            passBox.PackStart(new Label("Contraseña:"), false, false, 0);
            passBox.PackStart(txtPass, true, true, 0);
            passBox.ShowAll();
            ExtraWidget = passBox;
            DefaultResponse = ResponseType.Ok;
            DestroyWithParent = true;

            // Hidden rather than destroyed, so the file and password can still be read after Run.
            Response += (o, args) => Hide();
        }
    }
}
