/*
 * Keeps a form's position and size in a small XML file. On start the file is read if it exists and
 * otherwise created from the current bounds, and it can be rewritten whenever the bounds change.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Xml.Linq;

namespace Client
{
    public class LayoutManager
    {
        public static void InitLayout(string fileName, Form control)
        {
            // Manual placement lets the Left and Top values read from the file take effect instead
            // of the form's default start position.
            control.StartPosition = FormStartPosition.Manual;
            if (File.Exists(fileName))
            {
                LoadBounds(fileName, control);
            }
            else
            {
                SaveBounds(fileName, control);
            }
        }

        public static void LoadBounds(string fileName, Form control)
        {
            XDocument xdoc = XDocument.Load(fileName);
            XElement root = xdoc.Root;
            // Element names are built in the root's default namespace, so lookups still match if
            // the file declares one; files written by SaveBounds declare none.
            Func<string, XName> xname = (x) => root.GetDefaultNamespace().GetName(x);
            // A missing element throws on .Value and a non-integer throws from int.Parse; nothing
            // here catches either.
            control.Left = int.Parse(root.Element(xname("Left")).Value);
            control.Top = int.Parse(root.Element(xname("Top")).Value);
            control.Width = int.Parse(root.Element(xname("Width")).Value);
            control.Height = int.Parse(root.Element(xname("Height")).Value);
        }


        public static void SaveBounds(string fileName, Form control)
        {
            Base.FileSystem.LeaveExistingDirectory(Path.GetDirectoryName(fileName));
            var xdoc = new XDocument();

            // Writes the same four element names LoadBounds reads, replacing any existing file.
            var root = new XElement("Layout");
            root.Add(new XElement("Left", control.Left));
            root.Add(new XElement("Top", control.Top));
            root.Add(new XElement("Width", control.Width));
            root.Add(new XElement("Height", control.Height));
            xdoc.Add(root);
            xdoc.Save(fileName);
            Base.Logger.Log($"The layout file has been updated: {control.Bounds}.");
        }
    }
}
