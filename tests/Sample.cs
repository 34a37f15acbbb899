/*
 * Helpers that build and open a Program over a named layout and the sample data model, and that
 * turn results into plain strings for assertions. Create only constructs the program, while Open
 * also calls its Open method, so a test that must act before opening uses Create. Console
 * redirects the process-wide Console.Out while an action runs, which is why the assembly attribute
 * turns off parallel test runs: two tests redirecting at once would capture each other's text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Example;
using torneTec.Common.PropertyConfiguration.Adapter;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Starts the example host on a layout and the sample data model.</summary>
    internal static class Sample
    {
        public static Program Create(string layout, string preSelectionId, string displayContext)
        {
            // The data model is resolved against the test output directory, so the tests do not
            // depend on the current working directory.
            string dataModel = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sample.datamodel.xml");
            // Each program gets its own new StringWriter, so output from one test never leaks into
            // another.
            return new Program(layout, dataModel, preSelectionId, displayContext, new StringWriter());
        }

        public static Program Open(string layout, string preSelectionId, string displayContext)
        {
            Program program = Create(layout, preSelectionId, displayContext);
            program.Open();
            return program;
        }

        public static Program Open()
        {
            // Default sample layout with no preselected item and no display context.
            return Open("Sample.layout", null, null);
        }

        public static string Output(Program program)
        {
            return program.Dialog.Output.ToString();
        }

        public static string[] Names(IEnumerable<ITreeNodeItem> nodes)
        {
            List<string> names = new List<string>();
            foreach (ITreeNodeItem node in nodes)
            {
                // The cast throws InvalidCastException for any node that is not a TreeNodeItem.
                names.Add(((TreeNodeItem)node).DisplayName);
            }
            return names.ToArray();
        }

        public static string[] Names(IEnumerable<IPropertyItem> items)
        {
            List<string> names = new List<string>();
            foreach (IPropertyItem item in items)
            {
                // Any item that is not a PropertyNode is cast to PropertyValue, so an item of
                // another type throws.
                names.Add(item is PropertyNode ? ((PropertyNode)item).DisplayName : ((PropertyValue)item).DisplayName);
            }
            return names.ToArray();
        }

        /// <summary>Runs what Console prints while the action runs (the stand-in's message dialogs).</summary>
        public static string Console(Action action)
        {
            TextWriter original = System.Console.Out;
            StringWriter writer = new StringWriter();
            System.Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                // Restored in finally so later tests write to the real console even when the
                // action throws; in that case the exception propagates and no text is returned.
                System.Console.SetOut(original);
            }
            return writer.ToString();
        }
    }
}
