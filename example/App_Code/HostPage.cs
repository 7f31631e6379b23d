// The example's part of SharePoint: the zone chrome around each web part, and the edit pane.
using System;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.Adapters;
using System.Web.UI.WebControls.WebParts;
using EvneRix;

// Writes a plain div as a web part's outer tag, as the zone's chrome does.
public class WebPartChrome : WebControlAdapter
{
    /// <summary>
    /// Takes the place of the part's own outer tag, so a part that renders nothing still leaves an
    /// empty ms-WPBody div.
    /// </summary>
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
        // Every web part on the page then renders its outer tag through WebPartChrome.
        Request.Browser.Adapters[typeof(WebPart)] = typeof(WebPartChrome);
        base.OnPreInit(e);
    }

    // Opened for editing (?edit=1), the page shows each part's editor parts, as SharePoint's tool pane does.
    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        if (Request.QueryString["edit"] != "1") return;
        // ToList copies the parts first, because adding panes to Form.Controls while enumerating
        // it would throw.
        foreach (SolneNia part in Form.Controls.OfType<SolneNia>().ToList())
        {
            // Appended to the form, each pane renders after the parts. A control added during
            // OnInit still gets its own OnInit.
            Form.Controls.Add(new ToolPane { Part = part, Editors = part.CreateEditorParts() });
        }
    }
}

// The tool pane, in place of the EditorZone that Mono's System.Web lacks: it holds a part's editor parts,
// applies them to the part when Apply is pressed, and syncs them with the part before they render.
public class ToolPane : Control
{
    public WebPart Part;
    public EditorPartCollection Editors;

    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        foreach (EditorPart editor in Editors)
        {
            // An EditorZone would set these; Mono's EditorPart keeps them private and refuses to render without a zone.
            typeof(EditorPart).GetField("zone", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(editor, this);
            // GetField gives null when no field has that name, and SetValue then throws.
            typeof(EditorPart).GetField("webPartToEdit", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(editor, Part);
            Controls.Add(editor);
        }
        // Named from the part's ID, so for the part "Weather" the button posts back as
        // "Weather_apply".
        Button apply = new Button { ID = Part.ID + "_apply", Text = "Apply" };
        apply.Click += (sender, args) =>
        {
            foreach (EditorPart editor in Editors)
            {
                editor.ApplyChanges();
            }
        };
        Controls.Add(apply);
    }

    protected override void OnPreRender(EventArgs e)
    {
        // On a postback this runs after the Apply click, so the editors show the values just
        // applied.
        foreach (EditorPart editor in Editors)
        {
            editor.SyncChanges();
        }
        base.OnPreRender(e);
    }
}
