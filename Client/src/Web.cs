/*
 * Static helpers for a WinForms WebBrowser's DOM. They toggle an element's enabled state through
 * its input flag and an enabled_ class marker, compare the focused element's id, invoke page
 * script functions, hide elements and remove them.
 */
namespace Client;

public class Web {
    public static void ElementSetEnabled(HtmlElement htmlElement, bool enabled) {
        // Only input tags get the native Enabled flag; other tags rely on the class marker alone.
        if (string.Equals(htmlElement.TagName, "input", StringComparison.OrdinalIgnoreCase)) {
            htmlElement.Enabled = enabled;
        }

        // Overwrites the character after the first "enabled_" in the class list, so "btn
        // enabled_0" becomes "btn enabled_1"; a class list without the marker is left unchanged.
        ReadOnlySpan<char> pattern = "enabled_".AsSpan();
        Span<char> cls = htmlElement.GetAttribute("className").ToCharArray().AsSpan();
        int pos = cls.IndexOf(pattern);
        if (pos >= 0) {
            cls[pos + pattern.Length] = enabled ? '1' : '0';
            htmlElement.SetAttribute("className", cls.ToString());
        }
    }

    public static string GetActiveElementId(WebBrowser web) {
        return web?.Document?.ActiveElement?.Id;
    }

    public static string GetActiveElementId(HtmlDocument doc) {
        return doc?.ActiveElement?.Id;
    }

    /// <summary>
    /// Returns false when nothing has focus or the focused element has no id, so two id-less
    /// elements never match.
    /// </summary>
    public static bool IsActiveElement(WebBrowser web, HtmlElement element) {
        string curId = GetActiveElementId(web);
        if (curId != null) {
            return curId == element?.Id;
        }
        return false;
    }

    public static bool IsActiveElement(HtmlElement element) {
        string curId = GetActiveElementId(element.Document);
        if (curId != null) {
            return curId == element?.Id;
        }
        return false;
    }

    public static object CallJavascript(WebBrowser web, string functionName, object[] args) {
        return web.Document.InvokeScript(functionName, args);
    }

    public static object CallJavascript(HtmlDocument doc, string functionName, object[] args) {
        return doc.InvokeScript(functionName, args);
    }

    public static void ElementSetVisible(HtmlElement element, bool visible) {
        dynamic domElement = element.DomElement;
        // Sets visibility through the COM runtimeStyle; a hidden element still occupies its layout
        // space.
        domElement.runtimeStyle.visibility = (visible ? "visible" : "hidden");
    }

    public static void ElementRemove(HtmlElement element) {
        // Emptying OuterHtml removes the element itself from the page, not just its content.
        element.OuterHtml = "";
    }
}
