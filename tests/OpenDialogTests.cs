/*
 * Checks the dialog that opening builds from a layout: title, help file, tree, expansion,
 * preselection, categories, property values, ranges, controls and formats. It also covers skipping
 * a layout that fails to parse, the fatal report for an undefined layout reference, and display
 * rules under a display context. Category merging and pruning and wildcard iteration are checked
 * too. Each test opens a Sample program with a layout, an optional node to preselect and an
 * optional display context, then walks Dialog.Root and Dialog.Selected.
 */
using System;
using System.Collections.Generic;
using Example;
using torneTec.Common.PropertyConfiguration;
using torneTec.Common.PropertyConfiguration.Adapter;
using torneTec.Common.PropertyConfiguration.Controls;
using torneTec.HostCoreServer;
using Xunit;

namespace Tests
{
    /// <summary>Initialize and BuildDataStructure build the dialog from the layout.</summary>
    public class OpenDialogTests
    {
        [Fact]
        public void BuildsTreeCategoriesAndValuesOfTheSample()
        {
            Program program = Sample.Open("Sample.layout", "Channel 2", null);
            PropertyConfiguratorDialog dialog = program.Dialog;

            Assert.Equal("IO Board 1234 (05)", dialog.DialogTitle);
            Assert.Equal("IOBoard.chm", dialog.HelpFile);
            Assert.True(dialog.PropertyInfoBar.Visible);
            // Opening records only NotConfigured; Configured needs a later successful commit.
            Assert.Equal(new[] { ConfigurationStatus.NotConfigured }, program.Source.StatusChanges.ToArray());

            TreeNodeItem root = (TreeNodeItem)dialog.Root;
            Assert.Equal("IO Board 1234", root.DisplayName);
            // Help ids appear on the built nodes as numbers.
            Assert.Equal(10, root.HelpId);
            Assert.Equal(new[] { "Run selftest" }, root.ContextMenuItems);
            Assert.Equal(new[] { "All channels", "Station of Ann" }, Sample.Names(root.TreeNodeItems));
            TreeNodeItem channels = (TreeNodeItem)root.TreeNodeItems[0];
            Assert.Equal(new[] { "Channel 1: Input A", "Channel 2: Output B" }, Sample.Names(channels.TreeNodeItems));

            // Expand modes: Always, OnParentExpanded under an expanded parent, OnPreSelect only
            // for the preselected node, Never.
            Assert.True(root.Expanded);
            Assert.True(channels.Expanded);
            Assert.False(((TreeNodeItem)channels.TreeNodeItems[0]).Expanded);
            Assert.True(((TreeNodeItem)channels.TreeNodeItems[1]).Expanded);
            Assert.False(((TreeNodeItem)root.TreeNodeItems[1]).Expanded);
            // Channel 2, the node passed to Open, becomes the selected node.
            Assert.Same(channels.TreeNodeItems[1], dialog.Selected);

            // Categories of the selected channel, labelled by a data model value.
            PropertyNode category = (PropertyNode)dialog.Selected.PropertyNodes[0];
            Assert.Equal("Output B", category.DisplayName);
            Assert.Equal(200, category.HelpId);
            Assert.Equal(new[] { "Label", "Gain", "Mode", "Active", "Offset", "Temperature" }, Sample.Names(category.PropertyItems));
            PropertyValue gain = (PropertyValue)category.PropertyItems[1];
            Assert.Equal(2.0, gain.Value);
            Assert.Equal("V/V", gain.Unit);
            Assert.Equal(201, gain.HelpId);
            // Gain carries a double range up to 10, with the maximum itself excluded.
            PropertyValueRange<double> range = (PropertyValueRange<double>)gain.Range;
            Assert.Equal(10.0, range.MaxValue);
            Assert.Equal(RangeBoundaries.ExcludeMax, range.Boundary);
            Assert.IsType<PropertyTextboxCtrl>(gain.PropertyControl);
            Assert.IsType<PropertyListboxCtrl>(((PropertyValue)category.PropertyItems[2]).PropertyControl);
            Assert.Equal(false, ((PropertyValue)category.PropertyItems[3]).Value);
            // Offset is formatted to two decimals, so 0.125 is shown as 0.13.
            Assert.Equal("0.13", ((PropertyValue)category.PropertyItems[4]).DisplayValueFormat.FormatValue(0.125));
            PropertyValue temperature = (PropertyValue)category.PropertyItems[5];
            Assert.False(temperature.Enabled);
            Assert.Equal(ModificationType.OldAndValid, temperature.Modified);
        }

        [Fact]
        public void SkipsAnInvalidLayoutAndReportsAMissingReference()
        {
            Program program = Sample.Create("Sample.layout", null, null);
            // A layout that fails to parse is put first in the list, and the dialog still opens
            // from Sample.layout after it.
            program.Source.LayoutList.Insert(0, new LayoutStruct("DuplicateVariable.layout", "Main"));
            program.Open();
            Assert.Equal("IO Board 1234", ((TreeNodeItem)program.Dialog.Root).DisplayName);

            Program broken = Sample.Create("Broken.layout", null, null);
            Exception error = null;
            // Open's failure is recorded rather than thrown, and the output is captured; the inner
            // exception is the undefined-reference one, and no root node is built.
            string printed = Sample.Console(delegate { error = Record.Exception(delegate { broken.Open(); }); });
            Assert.IsType<torneTec.HostCoreServer.DataModelDisplay.UndefinedLayoutReferenceException>(error.InnerException);
            Assert.Contains("Display Adapter 211.41 #4 Fatal", printed);
            Assert.Null(broken.Adapter.RootNode);
        }

        [Fact]
        public void HidesAndLocksPropertiesUnderTheDisplayContext()
        {
            Program program = Sample.Open("Sample.layout", "Channel 1", "Operator");
            IPropertyNode channel = program.Dialog.Selected.PropertyNodes[0];
            // Under Operator, Gain is hidden and Name is read-only; under Service, neither rule
            // applies.
            Assert.DoesNotContain("Gain", Sample.Names(channel.PropertyItems));
            PropertyValue name = (PropertyValue)program.Dialog.Root.PropertyNodes[0].PropertyItems[2];
            Assert.Equal("Name", name.DisplayName);
            Assert.True(name.ReadOnly);

            Program other = Sample.Open("Sample.layout", "Channel 1", "Service");
            Assert.Contains("Gain", Sample.Names(other.Dialog.Selected.PropertyNodes[0].PropertyItems));
            Assert.False(((PropertyValue)other.Dialog.Root.PropertyNodes[0].PropertyItems[2]).ReadOnly);
        }

        [Fact]
        public void MergesAndPrunesCategories()
        {
            IPropertyNode general = Sample.Open().Dialog.Root.PropertyNodes[0];
            // "Settings" of two grid types merge as siblings; "Advanced", labelled "Settings" too,
            // merges into its parent; "Empty" has no value and is pruned; the mapping's root
            // becomes the "Calibration" category.
            Assert.Equal(new[] { "Serial", "Variant", "Name", "Location", "Settings", "Calibration" }, Sample.Names(general.PropertyItems));
            PropertyNode settings = (PropertyNode)general.PropertyItems[4];
            Assert.Equal(new[] { "Selftest Result 1", "SelftestButton 1", "Timeout" }, Sample.Names(settings.PropertyItems));
            Assert.Equal(new[] { "Date", "Factor" }, Sample.Names(((PropertyNode)general.PropertyItems[5]).PropertyItems));
        }

        [Fact]
        public void IteratesWildcardsByElementTypeAndPrunesEmptyNodes()
        {
            Program program = Sample.Open("Rules.layout", null, null);
            ITreeNodeItem root = program.Dialog.Root;
            // "Channels\*" (all elements): "Channel 3" is disabled, "Note" is a value, so its
            // mapping gives no category and the node is pruned; "Info\*" gives its four values,
            // and no nodes; a wildcard without matches leaves no combination.
            Assert.Equal(new[] { "Channel 1", "Channel 2", "Serial", "Variant", "Name", "Location", "Channel 1 of Test bench", "Channel 2 of Test bench" },
                Sample.Names(root.TreeNodeItems));
            ConsistentNode board = (ConsistentNode)program.Source.Contexts["Board"];
            // The pruned node no longer listens to the value its label read.
            Assert.Equal(0, ((ConsistentValue)board.Find(@"Channels\Note")).HandlerCount);

            // Every combination depends on the value declared before the wildcard.
            ((ConsistentValue)board.Find(@"Info\Name")).Value = "Rig";
            // Entries 6 and 7 are the two combinations after the wildcard, and both are relabelled
            // from the changed Name.
            Assert.Equal(new[] { "Channel 1 of Rig", "Channel 2 of Rig" }, Sample.Names(new List<ITreeNodeItem>(root.TreeNodeItems).GetRange(6, 2)));
        }
    }
}
