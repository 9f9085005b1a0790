/*
 * Shows a small window with an animated loading image from an embedded resource and a short
 * message. It closes itself three seconds after it is created, whatever work is still going on.
 */
using Gtk;
using Gdk;

public class WaitDialog : Dialog
{
    Gtk.Window parent;
    Label label;
    VBox vbox;

    public WaitDialog(Gtk.Window parent) : base()
    {
        this.parent = parent;

        Title = "Verficando firma...";
        SetDefaultSize (250, 210);
        SetPosition(WindowPosition.Center);
        Resizable = false;
        PixbufAnimation animation = PixbufAnimation.LoadFromResource("GtkMimeTor.res.load.gif");

        Image image = new Image();
        image.PixbufAnimation = animation;

        image.SetSizeRequest(50, 50);

        vbox = new VBox(false, 10);
        vbox.BorderWidth = 15;
        
        Alignment alignment = new Alignment(.5f, .5f, 0f, 0f);
        alignment.Add(image);        
        
        vbox.PackStart(alignment, true, true, 20);
        
        label = new Label();
        label.UseMarkup = true;
        label.Markup = "<span font_desc='Arial Bold 7'> <b>Espere un momento...</b> </span>"; 

        HBox hboxLabel = new HBox();
        hboxLabel.PackStart(label, false, false, 0);

        vbox.PackEnd(hboxLabel, false, false, 0);
        
        ContentArea.Add(vbox);
        this.ShowAll();

        // Returning false from OnTimer makes this a one-shot timeout, so Destroy runs only once.
        GLib.Timeout.Add(3000, new GLib.TimeoutHandler(OnTimer));
    }

    bool OnTimer()
    {
        this.Destroy();
        return false;
    }
}
