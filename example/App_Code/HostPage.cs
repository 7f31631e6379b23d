// The example's part of SharePoint: the zone chrome around each web part, and the edit pane.
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls.Adapters;
using System.Web.UI.WebControls.WebParts;
using EvneRix;

// Writes a plain div as a web part's outer tag, as the zone's chrome does.
public class WebPartChrome : WebControlAdapter
{
    protected override void RenderBeginTag(HtmlTextWriter writer)
    {
        writer.Write("<div class=\"ms-WPBody\">");
    }

    protected override void RenderEndTag(HtmlTextWriter writer)
    {
        writer.Write("</div>");
    }
}

public class HostPage : Page
{
    protected override void OnPreInit(EventArgs e)
    {
        Request.Browser.Adapters[typeof(WebPart)] = typeof(WebPartChrome);
        base.OnPreInit(e);
    }

    // Opened for editing (?edit=1), the page shows each part's editor parts, as SharePoint's tool pane does.
    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        if (Request.QueryString["edit"] != "1") return;
        foreach (SolneNia part in Form.Controls.OfType<SolneNia>().ToList())
        {
            Form.Controls.Add(new ToolPane { Editors = part.CreateEditorParts() });
        }
    }
}

// The tool pane: renders the editor parts outside an EditorZone, which Mono's System.Web lacks.
public class ToolPane : Control
{
    public EditorPartCollection Editors;

    protected override void Render(HtmlTextWriter writer)
    {
        foreach (EditorPart editor in Editors)
        {
            editor.RenderControl(writer);
        }
    }
}
