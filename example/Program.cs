/*
 * Drives a PropertyConfiguratorDialog from the console. The dialog sits on a
 * DataModelDisplayAdapter over a data model read from file, and the program prints the dialog's
 * state after each command. The constructor fills the AdapterPluginSource with one layout, the
 * contexts from DataModelFile.Load and the optional preselection and display context. Main then
 * calls Open, which must come before Run, because every command reads the dialog's tree or
 * selection. Run splits each input line with Split and dispatches it through Execute. Some
 * commands act as the user would (select, set, click), others as the host would on the consistent
 * values (change, readonly, monitor), so their effect on the dialog shows in the printed output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using torneTec.Common.PropertyConfiguration;
using torneTec.Common.PropertyConfiguration.Adapter;
using torneTec.Common.PropertyConfiguration.Controls;
using torneTec.HostCoreServer;

namespace Example
{
    /// <summary>
    /// The host's part: starts the Display Adapter on a layout and a data model file, prints the
    /// dialog and acts for the user on the commands read from standard input.
    /// </summary>
    public class Program
    {
        private readonly AdapterPluginSource source = new AdapterPluginSource();
        private readonly PropertyConfiguratorDialog dialog = new PropertyConfiguratorDialog();
        private readonly DataModelDisplayAdapter adapter = new DataModelDisplayAdapter();
        private readonly TextWriter output;

        public Program(string layout, string dataModel, string preSelectionId, string displayContext, TextWriter output)
        {
            this.output = output;
            // The dialog is given this writer too, so whatever it writes to its Output lands in
            // the same stream as this class's lines.
            dialog.Output = output;
            // The layout file is registered under the key "Main", and it is the only layout the
            // source gets.
            source.LayoutList.Add(new LayoutStruct(layout, "Main"));
            // Exceptions from Load, such as a missing file, bad XML or an unknown value type,
            // escape the constructor. Main builds the Program outside its try block, so these end
            // the process unhandled rather than as exit code 1.
            foreach (KeyValuePair<string, IConsistentElement> context in DataModelFile.Load(dataModel))
            {
                source.Contexts.Add(context);
            }
            source.PreSelectionId = preSelectionId;
            source.DisplayContext = displayContext;
        }

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: Example.exe <layout> <data model file> [preselection id] [display context]");
                return 2;
            }
            // The third and fourth arguments are optional and are passed as null when absent.
            Program program = new Program(args[0], args[1], args.Length > 2 ? args[2] : null, args.Length > 3 ? args[3] : null, Console.Out);
            try
            {
                program.Open();
            }
            catch (Exception e)
            {
                string reason = e.Message;
                // The inner exceptions are joined in order, so an exception A wrapping B wrapping
                // C reads "A: B: C".
                for (Exception inner = e.InnerException; inner != null; inner = inner.InnerException)
                {
                    reason += ": " + inner.Message;
                }
                Console.WriteLine("The dialog did not open: " + reason);
                // Exit code 1 means the dialog failed to open, 2 means bad usage and 0 means a
                // normal run.
                return 1;
            }
            program.Run(Console.In);
            return 0;
        }

        public AdapterPluginSource Source
        {
            get { return source; }
        }

        public PropertyConfiguratorDialog Dialog
        {
            get { return dialog; }
        }

        public DataModelDisplayAdapter Adapter
        {
            get { return adapter; }
        }

        public void Open()
        {
            // The third argument is passed as null. The first printout shows the tree and
            // selection the dialog starts with.
            dialog.Open(adapter, source, null);
            PrintDialog();
        }

        /// <summary>Reads commands until "quit" or the end of the input, then disposes the adapter.</summary>
        public void Run(TextReader input)
        {
            string line;
            // The loop ends at the end of the input or on a line that is "quit" apart from
            // surrounding whitespace. Blank lines are skipped without being echoed.
            while ((line = input.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length > 0)
                {
                    // Echoing the command marks which command the following output belongs to.
                    output.WriteLine("> " + line);
                    try
                    {
                        Execute(Split(line));
                    }
                    catch (Exception e)
                    {
                        // Missing words, unknown names or bad values surface here as exceptions.
                        // They are written as one error line and the loop reads on.
                        output.WriteLine("error: " + e.Message);
                    }
                }
            }
            // The adapter is disposed on either way out of the loop, whether "quit" or the end of
            // input.
            adapter.Dispose();
            output.WriteLine("adapter disposed");
        }

        public void Execute(string[] words)
        {
            // Run passes only non-blank lines, and Split turns any non-blank line into at least
            // one word, so words[0] exists. A missing later word throws IndexOutOfRangeException,
            // which Run reports.
            switch (words[0])
            {
                case "tree":
                    PrintDialog();
                    break;
                case "select":
                    dialog.Select(FindNode(words[1]));
                    PrintSelected();
                    break;
                case "prop":
                    dialog.SelectProperty(FindProperty(words[1]));
                    PrintInfoBar();
                    break;
                case "set":
                    PropertyValue property = FindProperty(words[1]);
                    // A checkbox control gets a bool parsed from the text. Any other control gets
                    // the text itself, with each two-character sequence \n turned into a real line
                    // break, so "a\nb" becomes two lines.
                    object value = property.PropertyControl is PropertyCheckboxCtrl ? (object)bool.Parse(words[2]) : words[2].Replace("\\n", Environment.NewLine);
                    output.WriteLine(dialog.Edit(property, value) ? "accepted" : "refused");
                    PrintSelected();
                    break;
                case "click":
                    if (!dialog.ClickButton(FindProperty(words[1])))
                    {
                        output.WriteLine("refused: the button is read-only or disabled");
                    }
                    PrintSelected();
                    break;
                case "menu":
                    // The menu index is parsed with the current culture and handed to the dialog
                    // unchecked.
                    dialog.ClickContextMenu(FindNode(words[1]), int.Parse(words[2]));
                    PrintSelected();
                    break;
                case "change":
                    ConsistentValue changed = FindValue(words[1], words[2]);
                    // The consistent value is written directly, as the host would write it. The
                    // whole dialog is reprinted because such a change may affect more than the
                    // selection.
                    changed.Value = Convert(changed.Value, words[3]);
                    PrintDialog();
                    break;
                case "readonly":
                    FindValue(words[1], words[2]).ReadOnly = bool.Parse(words[3]);
                    PrintSelected();
                    break;
                case "monitor":
                    ConsistentValue monitored = FindValue(words[1], words[2]);
                    // The text is converted to the type of Value, not to the type of the current
                    // MonitoringValue.
                    monitored.MonitoringValue = Convert(monitored.Value, words[3]);
                    PrintSelected();
                    break;
                case "refresh":
                    source.Refresh();
                    PrintDialog();
                    break;
                case "commit":
                    output.WriteLine(adapter.Commit() ? "committed" : "commit failed");
                    break;
                case "close":
                    // Only the exact word "ok" means OK, so "close OK" closes with Cancel.
                    output.WriteLine(dialog.Close(words[1] == "ok" ? DialogResult.OK : DialogResult.Cancel) ? "closed" : "close refused");
                    break;
                default:
                    // Any unknown command word prints this list of commands.
                    output.WriteLine("commands: tree, select <node path>, prop <property>, set <property> <value>, click <property>, "
                        + "menu <node path> <index>, change <context> <path> <value>, readonly <context> <path> true|false, "
                        + "monitor <context> <path> <value>, refresh, commit, close ok|cancel, quit");
                    break;
            }
        }

        /// <summary>
        /// The result takes the type of current, so current must not be null. Enums are parsed by
        /// member name, case-sensitively. Array and list values are not IConvertible, so ChangeType
        /// throws InvalidCastException for them and "change" cannot set them.
        /// </summary>
        private static object Convert(object current, string text)
        {
            if (current is Enum)
            {
                return Enum.Parse(current.GetType(), text);
            }
            // The full name is needed because this class's own Convert method hides
            // System.Convert. The invariant culture makes "2.5" mean two and a half on any locale.
            return System.Convert.ChangeType(text, current.GetType(), System.Globalization.CultureInfo.InvariantCulture);
        }

        private ConsistentValue FindValue(string context, string path)
        {
            // The contexts come from DataModelFile.Load as ConsistentNode trees, which is what the
            // cast expects. A path that ends at a node rather than a value counts as not found.
            ConsistentValue value = ((ConsistentNode)source.Contexts[context]).Find(path) as ConsistentValue;
            if (value == null)
            {
                throw new ArgumentException("No value '" + path + "' in context '" + context + "'.");
            }
            return value;
        }

        /// <summary>Finds a tree node by its display names, separated by '/'.</summary>
        public TreeNodeItem FindNode(string path)
        {
            // A virtual root has no name to match, so the path starts at its children. A real root
            // must itself be the first part of the path, as in "Device/Channels" for a root named
            // "Device".
            IList<ITreeNodeItem> nodes = dialog.Root is VirtualTreeNodeItem ? dialog.Root.TreeNodeItems : new ITreeNodeItem[] { dialog.Root };
            TreeNodeItem found = null;
            foreach (string name in path.Split('/'))
            {
                found = null;
                foreach (ITreeNodeItem node in nodes)
                {
                    // The loop does not stop at a match, so among siblings with the same display
                    // name the last one wins.
                    if (((TreeNodeItem)node).DisplayName == name)
                    {
                        found = (TreeNodeItem)node;
                    }
                }
                if (found == null)
                {
                    throw new ArgumentException("No tree node '" + path + "'.");
                }
                nodes = found.TreeNodeItems;
            }
            return found;
        }

        /// <summary>Finds a property of the selected node by its display name.</summary>
        public PropertyValue FindProperty(string name)
        {
            // Values searches nested property nodes as well, depth first, and the first value with
            // the name is returned. With nothing selected, dialog.Selected is null and this line
            // throws NullReferenceException.
            foreach (PropertyValue value in Values(dialog.Selected.PropertyNodes))
            {
                if (value.DisplayName == name)
                {
                    return value;
                }
            }
            throw new ArgumentException("No property '" + name + "' in the selected node.");
        }

        /// <summary>
        /// Yields values in display order, descending into each nested property node where it
        /// appears. Items that are neither a node nor a value are skipped.
        /// </summary>
        private static IEnumerable<PropertyValue> Values(IEnumerable<IPropertyNode> nodes)
        {
            foreach (IPropertyNode node in nodes)
            {
                foreach (IPropertyItem item in node.PropertyItems)
                {
                    if (item is IPropertyNode)
                    {
                        foreach (PropertyValue value in Values(new IPropertyNode[] { (IPropertyNode)item }))
                        {
                            yield return value;
                        }
                    }
                    else if (item is PropertyValue)
                    {
                        yield return (PropertyValue)item;
                    }
                }
            }
        }

        public void PrintDialog()
        {
            output.WriteLine("Dialog \"" + dialog.DialogTitle + "\", help file " + dialog.HelpFile);
            if (dialog.Root != null)
            {
                // The root is printed at depth 1, so it is indented by two spaces and each deeper
                // level by two more.
                PrintNode(dialog.Root, 1);
            }
            PrintSelected();
        }

        private void PrintNode(ITreeNodeItem item, int depth)
        {
            TreeNodeItem node = (TreeNodeItem)item;
            StringBuilder line = new StringBuilder(new string(' ', depth * 2));
            // "-" marks an expanded node and "+" a collapsed one. A virtual root is printed as a
            // placeholder instead of a display name.
            line.Append(node.Expanded ? "- " : "+ ").Append(node is VirtualTreeNodeItem ? "(virtual root)" : node.DisplayName);
            line.Append(" [image ").Append(node.ImageIndex).Append(", help ").Append(node.HelpId).Append("]");
            if (!string.IsNullOrEmpty(node.Description))
            {
                line.Append(" \"").Append(node.Description).Append("\"");
            }
            if (node.ContextMenuItems != null)
            {
                // The menu entries are copied into an array because this string.Join overload
                // takes a string array.
                line.Append(" menu: ").Append(string.Join(", ", new List<string>(node.ContextMenuItems).ToArray()));
            }
            output.WriteLine(line);
            foreach (ITreeNodeItem child in node.TreeNodeItems)
            {
                PrintNode(child, depth + 1);
            }
        }

        public void PrintSelected()
        {
            // With nothing selected, nothing is printed, not even the "Selected:" line.
            TreeNodeItem selected = (TreeNodeItem)dialog.Selected;
            if (selected == null)
            {
                return;
            }
            output.WriteLine("Selected: " + selected.DisplayName);
            foreach (IPropertyNode node in selected.PropertyNodes)
            {
                PrintProperty(node, 1);
            }
        }

        private void PrintProperty(IPropertyItem item, int depth)
        {
            string indent = new string(' ', depth * 2);
            PropertyNode node = item as PropertyNode;
            if (node != null)
            {
                output.WriteLine(indent + (node.Expanded ? "- " : "+ ") + node.DisplayName + " [image " + node.ImageIndex + ", help " + node.HelpId + "]"
                    + (string.IsNullOrEmpty(node.Description) ? string.Empty : " \"" + node.Description + "\""));
                foreach (IPropertyItem child in node.PropertyItems)
                {
                    PrintProperty(child, depth + 1);
                }
                return;
            }
            // Anything that is not a PropertyNode is taken to be a PropertyValue. Any other item
            // kind would throw InvalidCastException here.
            PropertyValue value = (PropertyValue)item;
            // The value's own display format is used when it has one. Otherwise Text gives the raw
            // value.
            string text = value.DisplayValueFormat != null ? value.DisplayValueFormat.FormatValue(value.Value) : Text(value.Value);
            List<string> notes = new List<string>();
            // The control's class name is shortened, so PropertyCheckboxCtrl prints as "Checkbox".
            notes.Add(value.PropertyControl == null ? "no control" : value.PropertyControl.GetType().Name.Replace("Property", string.Empty).Replace("Ctrl", string.Empty));
            if (value.Range != null)
            {
                notes.Add("range " + value.Range);
            }
            if (value.ReadOnly)
            {
                notes.Add("read-only");
            }
            if (!value.Enabled)
            {
                notes.Add("disabled");
            }
            if (value.Modified != ModificationType.None)
            {
                notes.Add(value.Modified.ToString());
            }
            if (value.HelpId != 0)
            {
                notes.Add("help " + value.HelpId);
            }
            // Each value becomes one line: name, " = ", text, the unit if any, then the notes in
            // brackets, such as "[Checkbox, read-only, disabled]".
            output.WriteLine(indent + value.DisplayName + " = " + text + (string.IsNullOrEmpty(value.Unit) ? string.Empty : " " + value.Unit)
                + " [" + string.Join(", ", notes.ToArray()) + "]");
        }

        private void PrintInfoBar()
        {
            foreach (PropertyConfigurationInfoBarItem item in dialog.PropertyInfoBar.InfoBarItems)
            {
                // Items that are not visible are left out of the printout.
                if (item.Visible)
                {
                    output.WriteLine("Info bar: " + item.Label + ": " + item.Value);
                }
            }
        }

        private static string Text(object value)
        {
            if (value is string)
            {
                // Line breaks become the two characters \n, the reverse of what "set" does, so a
                // multi-line value still prints on one line.
                return ((string)value).Replace(Environment.NewLine, "\\n");
            }
            return WorkingValue.Text(value);
        }

        /// <summary>
        /// Splits on spaces outside double quotes and drops the quotes themselves. Runs of spaces
        /// count as one, so `set Name "a b"` gives set, Name, a b. A pair of quotes with nothing
        /// inside still yields a word: `set Name ""` gives set, Name and an empty word. An unclosed
        /// quote runs to the end of the line.
        /// </summary>
        private static string[] Split(string line)
        {
            List<string> words = new List<string>();
            StringBuilder word = new StringBuilder();
            bool quoted = false;
            bool hadQuotes = false;
            foreach (char c in line.Trim())
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    hadQuotes = true;
                }
                else if (c == ' ' && !quoted)
                {
                    // hadQuotes keeps an empty quoted word from being dropped like the gap between
                    // two spaces.
                    if (word.Length > 0 || hadQuotes)
                    {
                        words.Add(word.ToString());
                        word.Length = 0;
                        hadQuotes = false;
                    }
                }
                else
                {
                    word.Append(c);
                }
            }
            if (word.Length > 0 || hadQuotes)
            {
                words.Add(word.ToString());
            }
            return words.ToArray();
        }
    }
}
