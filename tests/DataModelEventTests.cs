/*
 * Checks how an open dialog follows the host's consistent data model. Host-side changes to values,
 * read-only flags and monitored values reach tree labels, categories and properties, and a refresh
 * rebuilds the tree but keeps expansion and selection. It also covers custom actions from buttons
 * and context menus, and the handlers Dispose removes. Each test opens a Sample program, changes a
 * ConsistentValue directly through program.Source.Contexts, and then asserts on the dialog, on
 * handler counts or on the Sample output. Reports made on pool threads are polled through WaitFor
 * rather than read at once.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Example;
using torneTec.Common.PropertyConfiguration.Adapter;
using torneTec.Common.PropertyConfiguration.Controls;
using torneTec.HostCoreServer;
using torneTec.HostCoreServer.DataModelDisplay;
using Xunit;

namespace Tests
{
    /// <summary>Data model changes, custom actions, selection and dispose.</summary>
    public class DataModelEventTests
    {
        /// <summary>
        /// Casts the named context to ConsistentNode and looks up a backslash-separated path below
        /// it; a path that finds anything but a ConsistentValue makes the cast throw.
        /// </summary>
        private static ConsistentValue Consistent(Program program, string context, string path)
        {
            return (ConsistentValue)((ConsistentNode)program.Source.Contexts[context]).Find(path);
        }

        /// <summary>Waits for the reports the adapter makes on pool threads.</summary>
        private static void WaitFor(Program program, string report)
        {
            // Polls at most 200 times, 10 ms apart, so about two seconds in all, and stops as soon
            // as the report shows up; if it never does, the Assert.Contains below fails and lists
            // what was reported.
            for (int i = 0; i < 200 && !program.Source.Reports.Contains(report); i++)
            {
                Thread.Sleep(10);
            }
            Assert.Contains(report, program.Source.Reports);
        }

        [Fact]
        public void ShowsHostSideChanges()
        {
            Program program = Sample.Open("Sample.layout", "Channel 1", null);
            // One host-side change relabels three places: the selected tree node, the first
            // category of that node and the Label property itself.
            Consistent(program, "Board", @"Channels\Channel 1\Label").Value = "Sensor";
            Assert.Equal("Channel 1: Sensor", ((TreeNodeItem)program.Dialog.Selected).DisplayName);
            Assert.Equal("Sensor", ((PropertyNode)program.Dialog.Selected.PropertyNodes[0]).DisplayName);
            Assert.Equal("Sensor", program.FindProperty("Label").Value);

            // A read-only flag set on the host reaches the property that is already built, with no
            // refresh in between.
            Consistent(program, "Board", @"Channels\Channel 1\Gain").ReadOnly = true;
            Assert.True(program.FindProperty("Gain").ReadOnly);

            // A monitored value is set through MonitoringValue, and the property shows 23.5 at
            // once.
            Consistent(program, "Board", @"Channels\Channel 1\Temperature").MonitoringValue = 23.5;
            Assert.Equal(23.5, program.FindProperty("Temperature").Value);
            // A value change is not handed to the monitoring handler, which takes only
            // ValueSetActionEventArgs.
            Consistent(program, "Board", @"Channels\Channel 1\Temperature").Value = 30.0;
            // Even so, the plain value change still reaches the property and it shows 30.0.
            Assert.Equal(30.0, program.FindProperty("Temperature").Value);

            // Station is proxied: a host-side change rebuilds the tree.
            Consistent(program, "Station", "Operator").Value = "Bob";
            // The second child of the root is the Station node, labelled from Operator; the
            // rebuild gives it the new name and writes a Refresh line to the dialog output.
            Assert.Equal("Station of Bob", ((TreeNodeItem)program.Dialog.Root.TreeNodeItems[1]).DisplayName);
            Assert.Contains("[dialog] Refresh", Sample.Output(program));
        }

        [Fact]
        public void RefreshKeepsExpansionAndSelection()
        {
            Program program = Sample.Open("Sample.layout", "Channel 2", null);
            TreeNodeItem channels = program.FindNode("IO Board 1234/All channels");
            // Collapses a node that is expanded after opening, so the rebuild can be seen to keep
            // the user's state rather than the layout's.
            channels.Expanded = false;
            ITreeNodeItem selected = program.Dialog.Selected;
            // With Mode selected in the grid, the refresh is expected to bring that property into
            // view again.
            program.Dialog.SelectProperty(program.FindProperty("Mode"));

            program.Source.Refresh();
            // Refresh builds new node objects, so object identity changes while the collapsed
            // state, the parent's expansion and the selected node's label carry over.
            Assert.NotSame(channels, program.FindNode("IO Board 1234/All channels"));
            Assert.False(program.FindNode("IO Board 1234/All channels").Expanded);
            Assert.True(program.FindNode("IO Board 1234").Expanded);
            Assert.NotSame(selected, program.Dialog.Selected);
            Assert.Equal("Channel 2: Output B", ((TreeNodeItem)program.Dialog.Selected).DisplayName);
            Assert.Contains("[dialog] EnsureVisible Mode = Output", Sample.Output(program));

            // Under a virtual root, a selected tree node is found again in the new tree.
            Program virtualRoot = Sample.Create("Monitored.layout", null, null);
            // Replaces the first layout entry before Open, so the dialog is built from the
            // VirtualTree type instead.
            virtualRoot.Source.LayoutList[0] = new LayoutStruct("Monitored.layout", "VirtualTree");
            virtualRoot.Open();
            virtualRoot.Dialog.Select(virtualRoot.FindNode("Board at 21.5/Channel 2"));
            virtualRoot.Source.Refresh();
            Assert.Equal("Channel 2", ((TreeNodeItem)virtualRoot.Dialog.Selected).DisplayName);

            // A refresh before the host selected any node.
            Program unselected = Sample.Create("Sample.layout", null, null);
            // Initialize and BuildDataStructure are called by hand instead of Open, so Refresh
            // runs with no node selected.
            unselected.Adapter.Initialize(unselected.Dialog);
            unselected.Adapter.BuildDataStructure(unselected.Source, null);
            unselected.Source.Refresh();
            // No node was selected, so no pool thread reports hidden properties of one.
            Thread.Sleep(200);
            Assert.Contains("[dialog] Refresh", Sample.Output(unselected));
        }

        [Fact]
        public void MonitorsValuesThatTreeNodesDependOn()
        {
            Program program = Sample.Open("Monitored.layout", null, null);
            program.Dialog.Select(program.FindNode("Board at 21.5/Channel 1"));
            ConsistentValue temperature = Consistent(program, "Board", @"Channels\Channel 1\Temperature");
            temperature.MonitoringValue = 23.5;
            Assert.Equal(23.5, program.FindProperty("Temperature").Value);

            // Channel 1 leaves the tree, while the root's label still depends on its temperature.
            ((ConsistentNode)program.Source.Contexts["Board"]).Find(@"Channels\Channel 1").Enabled = false;
            program.Source.Refresh();
            // Only Channel 2 is left under the root once the disabled channel's node is gone.
            Assert.Equal(new[] { "Channel 2" }, Sample.Names(program.Dialog.Root.TreeNodeItems));
            temperature.MonitoringValue = 24.0;
            // After the node is removed and the value changes again, exactly one handler stays on
            // the temperature.
            Assert.Equal(1, temperature.HandlerCount);
        }

        [Fact]
        public void RunsCustomActionsOfButtonsAndContextMenus()
        {
            Program program = Sample.Open();
            // Clicking the button of Selftest Result 1 runs its action, which shows as
            // SelftestButton 1 turning true.
            program.Dialog.ClickButton(program.FindProperty("Selftest Result 1"));
            Assert.Equal(true, program.FindProperty("SelftestButton 1").Value);

            Program menu = Sample.Open();
            // Context menu item 0 of the root runs the same action; here the working value is read
            // through AdapterPropertyValue.
            menu.Dialog.ClickContextMenu(menu.Dialog.Root, 0);
            Assert.Equal(true, ((AdapterPropertyValue)menu.FindProperty("SelftestButton 1")).WorkingValue.Value);
        }

        [Fact]
        public void EnablesButtonsOnReadOnlyValuesOnlyWhenTheLayoutSaysSo()
        {
            Program program = Sample.Create("Sample.layout", null, null);
            // The value is made read-only before Open, so the property is read-only from the
            // moment it is built.
            Consistent(program, "Board", @"Selftest\Selftest Result 1").ReadOnly = true;
            program.Open();
            Assert.True(program.FindProperty("Selftest Result 1").ReadOnly);
            // Under Sample.layout the property stays read-only, and its control is still a custom
            // button with the Run text.
            Assert.Equal("Run", ((PropertyCustomCtrl)program.FindProperty("Selftest Result 1").PropertyControl).ButtonText);

            Program enabled = Sample.Create("ReadOnlyButton.layout", null, null);
            Consistent(enabled, "Board", @"Selftest\Selftest Result 1").ReadOnly = true;
            enabled.Open();
            // ReadOnlyButton.layout allows the button on read-only values, and the property then
            // reports itself as not read-only.
            Assert.False(enabled.FindProperty("Selftest Result 1").ReadOnly);
        }

        [Fact]
        public void ShowsInfoBarsAndReportsMonitoredProperties()
        {
            Program program = Sample.Open("Sample.layout", "Channel 1", null);
            // Opening with Channel 1 selected shows its monitored temperature, and the show report
            // comes from a pool thread.
            WaitFor(program, @"show Board\Channels\Channel 1\Temperature");
            program.Dialog.SelectProperty(program.FindProperty("Gain"));
            List<string> items = new List<string>();
            foreach (PropertyConfigurationInfoBarItem item in program.Dialog.PropertyInfoBar.InfoBarItems)
            {
                // Only visible entries are compared; hidden info bar items are skipped.
                if (item.Visible)
                {
                    items.Add(item.Label + ": " + item.Value);
                }
            }
            Assert.Equal(new[] { "Channel: Channel 1", "Label: Input A", "Range: 0 .. 10" }, items);

            // Selecting Channel 2 hides Channel 1's temperature and shows Channel 2's, and both
            // reports arrive asynchronously.
            program.Dialog.Select(program.FindNode("IO Board 1234/All channels/Channel 2: Output B"));
            WaitFor(program, @"hide Board\Channels\Channel 1\Temperature");
            WaitFor(program, @"show Board\Channels\Channel 2\Temperature");
        }

        [Fact]
        public void DisposeRemovesHandlersAndHidesMonitoredProperties()
        {
            Program program = Sample.Open("Sample.layout", "Channel 1", null);
            ConsistentValue label = Consistent(program, "Board", @"Channels\Channel 1\Label");
            ConsistentValue temperature = Consistent(program, "Board", @"Channels\Channel 1\Temperature");
            ConsistentValue bench = Consistent(program, "Station", "Bench");
            // Before Dispose, Label has one handler, Temperature two and Bench two; the Bench
            // count drops to one afterwards.
            Assert.Equal(1, label.HandlerCount);
            Assert.Equal(2, temperature.HandlerCount);
            Assert.Equal(2, bench.HandlerCount);

            program.Adapter.Dispose();
            Assert.Equal(0, label.HandlerCount);
            Assert.Equal(0, temperature.HandlerCount);
            // The proxy's own handler stays; the adapter no longer rebuilds on its updates.
            Assert.Equal(1, bench.HandlerCount);
            WaitFor(program, @"hide Board\Channels\Channel 1\Temperature");
            // Output is captured after the hide report, so a host change and a refresh after
            // Dispose can be shown to add nothing to it.
            string before = Sample.Output(program);
            Consistent(program, "Station", "Operator").Value = "Bob";
            program.Source.Refresh();
            Assert.Equal(before, Sample.Output(program));
        }
    }
}
