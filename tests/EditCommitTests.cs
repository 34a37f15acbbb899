/*
 * Covers editing in the dialog. Values are shown through formatters and controls, and text is
 * parsed back into working values. A range check can refuse an edit and restore the old value, and
 * an edit relabels what depends on it. Commit writes working values into the Board model. An edit
 * changes only the adapter's working value, and the model keeps its old value until Commit
 * succeeds; a successful Commit adds Configured to the source's status list. A failed check prints
 * a message, and Configured is not recorded. Closing with OK is refused while the last commit
 * failed, but Cancel still closes and unloads.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Example;
using torneTec.Common.PropertyConfiguration.Adapter;
using torneTec.HostCoreServer;
using torneTec.HostCoreServer.DataModelDisplay;
using Xunit;

namespace Tests
{
    /// <summary>Showing, editing, committing and closing.</summary>
    public class EditCommitTests
    {
        /// <summary>
        /// Looks up a backslash-separated path below the Board context only and casts the result to
        /// ConsistentValue.
        /// </summary>
        private static ConsistentValue Consistent(Program program, string path)
        {
            return (ConsistentValue)((ConsistentNode)program.Source.Contexts["Board"]).Find(path);
        }

        /// <summary>
        /// Reads the adapter's working value, which holds an accepted edit before Commit, instead
        /// of the value the grid shows.
        /// </summary>
        private static object Working(Program program, string property)
        {
            return ((AdapterPropertyValue)program.FindProperty(property)).WorkingValue.Value;
        }

        [Fact]
        public void ShowsValuesThroughFormattersAndControls()
        {
            Program program = Sample.Open("Sample.layout", "Channel 1", null);
            // The text comes from the display format applied to the value, not from the raw value.
            Assert.Equal("not set", program.FindProperty("Offset").DisplayValueFormat.FormatValue(program.FindProperty("Offset").Value));
            program.Dialog.Select(program.FindNode("IO Board 1234/All channels"));
            // Vector is shown as its elements joined by "; ", and Samples as one element per line
            // with a line break after each, the last one included.
            Assert.Equal("1; 2.5; 3", program.FindProperty("Vector").Value);
            Assert.Equal("1" + Environment.NewLine + "2" + Environment.NewLine + "3" + Environment.NewLine, program.FindProperty("Samples").Value);
        }

        [Fact]
        public void AcceptsAnEditInRange()
        {
            Program program = Sample.Open("Sample.layout", "Channel 1", null);
            // Edit returns true when the edit is accepted; 2.5 goes into the working value and
            // marks the property user-modified, while the model still holds 1.5.
            Assert.True(program.Dialog.Edit(program.FindProperty("Gain"), "2.5"));
            Assert.Equal(2.5, Working(program, "Gain"));
            Assert.Equal(ModificationType.UserModified, program.FindProperty("Gain").Modified);
            Assert.Equal(1.5, Consistent(program, @"Channels\Channel 1\Gain").Value);
        }

        [Fact]
        public void RefusesAnEditOutOfRangeAndRestoresTheOldValue()
        {
            Program program = Sample.Open("Sample.layout", "Channel 1", null);
            program.Dialog.Edit(program.FindProperty("Gain"), "2.5");
            // Sample.Console captures what the block prints; 10 is refused, and the message names
            // the Gain path and the rejected value.
            string printed = Sample.Console(delegate { Assert.False(program.Dialog.Edit(program.FindProperty("Gain"), "10")); });
            Assert.Contains(@"Display Adapter 211.41 #8 Error: Data Model 100.1 #1 Error: Board\Channels\Channel 1\Gain, 10", printed);
            // The refused edit leaves the earlier 2.5 in place, and the property stays
            // user-modified.
            Assert.Equal(2.5, Working(program, "Gain"));
            Assert.Equal(ModificationType.UserModified, program.FindProperty("Gain").Modified);
            // The restored path still counts as modified when the node is built again.
            program.Source.Refresh();
            Assert.Equal(ModificationType.Valid, program.FindProperty("Gain").Modified);
        }

        [Fact]
        public void ParsesVectorsAndMultilineCollections()
        {
            Program program = Sample.Open();
            program.Dialog.Select(program.FindNode("IO Board 1234/All channels"));
            string printed = Sample.Console(delegate
            {
                // A two-element vector and one with a non-number are both refused, and each prints
                // an Invalid Configuration line.
                Assert.False(program.Dialog.Edit(program.FindProperty("Vector"), "1; 2"));
                Assert.False(program.Dialog.Edit(program.FindProperty("Vector"), "1; x; 3"));
            });
            Assert.Contains("Invalid Configuration: Display Adapter 211.41 #7 Error: 2, 3", printed);
            Assert.Contains("Invalid Configuration: Display Adapter 211.41 #5 Error: Double", printed);
            Assert.Equal(new[] { 1.0, 2.5, 3.0 }, Working(program, "Vector"));
            Assert.True(program.Dialog.Edit(program.FindProperty("Vector"), "4; 5.5; 6"));
            Assert.Equal(new[] { 4.0, 5.5, 6.0 }, Working(program, "Vector"));

            // Samples parses one element per line into a List<int>, and its length may change from
            // three to two.
            Assert.True(program.Dialog.Edit(program.FindProperty("Samples"), "7" + Environment.NewLine + "8"));
            Assert.Equal(new List<int> { 7, 8 }, Working(program, "Samples"));
            // The text as shown ends each element with a line break.
            Assert.True(program.Dialog.Edit(program.FindProperty("Samples"), "1" + Environment.NewLine + "2" + Environment.NewLine));
            Assert.Equal(new List<int> { 1, 2 }, Working(program, "Samples"));
            // A failed check gives back the old elements.
            Consistent(program, @"Signals\Samples").Range = new WithoutNine();
            Sample.Console(delegate { Assert.False(program.Dialog.Edit(program.FindProperty("Samples"), "9")); });
            Assert.Equal(new List<int> { 1, 2 }, Working(program, "Samples"));
        }

        /// <summary>
        /// IRange whose Contains casts the value to List&lt;int&gt;, the type Samples parses into,
        /// and rejects any list with a 9 in it.
        /// </summary>
        private class WithoutNine : IRange
        {
            public bool Contains(object value)
            {
                return !((List<int>)value).Contains(9);
            }
        }

        [Fact]
        public void RelabelsDependentTreeNodesCategoriesAndProperties()
        {
            Program program = Sample.Open("Sample.layout", "Channel 1", null);
            // Editing Label relabels the tree node and the category, and marks Gain as
            // DependendModified; the tree update is written to the output.
            Assert.True(program.Dialog.Edit(program.FindProperty("Label"), "Sensor"));
            Assert.Equal("Channel 1: Sensor", ((TreeNodeItem)program.Dialog.Selected).DisplayName);
            Assert.Equal("Sensor", ((PropertyNode)program.Dialog.Selected.PropertyNodes[0]).DisplayName);
            Assert.Equal(ModificationType.DependendModified, program.FindProperty("Gain").Modified);
            Assert.Contains("[dialog] UpdateTreeNodeItems Channel 1: Sensor", Sample.Output(program));

            program.Dialog.Select(program.FindNode("IO Board 1234"));
            // Variant feeds the dialog title, so the edit to 7 changes the suffix from (05) to
            // (07).
            program.Dialog.Edit(program.FindProperty("Variant"), "7");
            Assert.Equal("IO Board 1234 (07)", program.Dialog.DialogTitle);
        }

        [Fact]
        public void CommitsEditsIntoTheConsistentModel()
        {
            Program program = Sample.Open("Sample.layout", "Channel 1", null);
            program.Dialog.Edit(program.FindProperty("Gain"), "2.5");
            // Channel 3 is disabled: its Gain out of range is only a warning.
            Assert.True(program.Adapter.Commit());
            Assert.Equal(2.5, Consistent(program, @"Channels\Channel 1\Gain").Value);
            // The newest status change is Configured once the commit succeeds.
            Assert.Equal(ConfigurationStatus.Configured, program.Source.StatusChanges[program.Source.StatusChanges.Count - 1]);
        }

        [Fact]
        public void ReportsFailedChecksAtCommit()
        {
            // Forced, the check fails for the disabled Channel 3 too: one message.
            Program forced = Sample.Open("Forced.layout", null, null);
            // The printed message names Channel 3's Gain path and its value of 12.
            string printed = Sample.Console(delegate { Assert.False(forced.Adapter.Commit()); });
            Assert.Contains(@"Display Adapter 211.41 #8 Error: Data Model 100.1 #1 Error: Board\Channels\Channel 3\Gain, 12", printed);

            Program program = Sample.Open();
            // Both out-of-range values are reported by one Commit under a single Invalid
            // Configuration header.
            Consistent(program, @"Selftest\Timeout").Value = 99;
            Consistent(program, @"Signals\Level").Value = 11;
            printed = Sample.Console(delegate { Assert.False(program.Adapter.Commit()); });
            Assert.Contains("[message browser] Invalid Configuration", printed);
            Assert.Contains(@"Board\Selftest\Timeout, 99", printed);
            Assert.Contains(@"Board\Signals\Level, 11", printed);
            Assert.DoesNotContain(ConfigurationStatus.Configured, program.Source.StatusChanges);
        }

        [Fact]
        public void RefusesOkWhileTheLastCommitFailed()
        {
            Program program = Sample.Open();
            Consistent(program, @"Selftest\Timeout").Value = 99;
            Sample.Console(delegate { program.Adapter.Commit(); });
            // OK is refused after the failed commit, while Cancel closes; the status list then
            // runs NotConfigured, Unloading, Unloaded.
            Assert.False(program.Dialog.Close(DialogResult.OK));
            Assert.True(program.Dialog.Close(DialogResult.Cancel));
            Assert.Equal(new[] { ConfigurationStatus.NotConfigured, ConfigurationStatus.Unloading, ConfigurationStatus.Unloaded }, program.Source.StatusChanges.ToArray());

            Program good = Sample.Open();
            Assert.True(good.Adapter.Commit());
            // After a good commit, OK closes and the status list ends with Unloaded without ever
            // passing through Unloading.
            Assert.True(good.Dialog.Close(DialogResult.OK));
            Assert.Equal(ConfigurationStatus.Unloaded, good.Source.StatusChanges[good.Source.StatusChanges.Count - 1]);
            Assert.DoesNotContain(ConfigurationStatus.Unloading, good.Source.StatusChanges);
        }
    }
}
