/*
 * Shows a modal credits dialog on a black background. Every 250 ms its label takes a random colour
 * and may be hidden or shown at random. Pressing Close destroys the dialog, which also stops the
 * timer.
 */
using System;
using Gtk;
using Gdk;

public class AboutDialog : Dialog
{
    Label label;
    Random rnd = new Random();
    /// <summary>
    /// Holds the label's current visibility; OnTimer may flip it and then applies it on each tick.
    /// </summary>
    bool visible = true;
    uint timer;

    public AboutDialog(Gtk.Window parent) : base()
    {
        Title = "OTI - Gobierno Electrónico";
        SetPosition(WindowPosition.Center);
        SetDefaultSize(400, 320);
      
        BorderWidth = 12;
        this.Modal = true;
        this.Resizable = false;
        this.AddButton("Cerrar", ResponseType.Close);

        Box contentArea = this.ContentArea;

        label = new Label();
        label.LineWrap = true;
        label.Justify = Justification.Center;

        label.Markup =
            "<span size='xx-large' weight='bold'>MimeTor</span>\n" +
            "<span size='small'>Versión 1.0.g • © 2025</span>\n\n" +
            "<span> <b>Desarrollador:</b> \nTomás Ibarra Ruiz \n\n<b>Equipo Base:</b> \nElena Vidal Soto \nÓscar Prado Lema" + 
            "\nDiego Arce Nuñez\nLucía Ferro Campos\nPablo Reyes Ortiz " +
            "\n\n <b>Desarrollado en OTI</b> \n" +
            "</span>";

        ModifyBg(StateType.Normal, new Gdk.Color(0, 0, 0));
        // Returning true from OnTimer keeps this timeout running until the dialog is destroyed,
        // which removes it.
        timer = GLib.Timeout.Add(250, new GLib.TimeoutHandler(OnTimer));
        this.Destroyed += (o, args) => GLib.Source.Remove(timer);
        contentArea.PackStart(label, true, true, 0);
        this.ShowAll();

        this.Response += (o, args) =>
        {
            if (args.ResponseId == ResponseType.Close)
                this.Destroy();
        };
    }

    /// <summary>
    /// Runs on the GLib main loop every 250 ms. rnd.Next(256) returns 0 to 255, so the toggle
    /// happens only for 129 to 255. That is 127 of 256 values, just under half of the ticks.
    /// </summary>
    bool OnTimer()
    {
        Gdk.Color randomColor = new Gdk.Color(
            (byte)rnd.Next(256),
            (byte)rnd.Next(256),
            (byte)rnd.Next(256));

        label.ModifyFg(StateType.Normal, randomColor);

        if (rnd.Next(256) > 128)
            visible = !visible;
        
        label.Visible = visible;

        return true;
    }
}
