using System.Collections.Generic;
using torneTec.HostCoreServer.DataModelDisplay;
using torneTec.HostCoreServer.DataModelDisplay.Xml;
using Xunit;

namespace Tests
{
    /// <summary>Reading a layout file into an XmlLayout.</summary>
    public class LayoutParserTests
    {
        [Fact]
        public void ParsesEverySectionOfALayout()
        {
            // Full.layout has every section, so this one parse feeds all the assertions below.
            XmlLayout layout = new LayoutParser("Full.layout").Parse();

            Assert.True(layout.UseProxyEvents);
            Assert.True(layout.UseRefreshEvents);
            Assert.False(layout.ForcedCheckMode);

            // Global variables keep their order, with FromInclude, from the included file, after
            // Full.layout's own three.
            Assert.Equal(new[] { "Serial", "Channel", "Product", "FromInclude" }, Ids(layout.GlobalVariables));
            // Serial reads the display value of Board\Serial and passes it through a string
            // modifier given by action id and full type name.
            DataModelValue serial = (DataModelValue)layout.GlobalVariables[0];
            Assert.Equal(DataModelGetter.DisplayValue, serial.Getter);
            Assert.Equal(@"Board\Serial", serial.DataModelSource.Path);
            Assert.Equal("DsNrModifier", serial.StringModifier.ActionId);
            Assert.Equal("torneTec.HostCoreServer.DataModelDisplay.Modifiers.DSNumberModifier", serial.StringModifier.TypeName);
            // Channel is a wildcard over nodes only, matched by the "*" token.
            DataModelWildcard channel = (DataModelWildcard)layout.GlobalVariables[1];
            Assert.Equal(DataModelElementType.NodesOnly, channel.ElementType);
            Assert.Equal("*", channel.WildcardToken);
            Assert.Equal("Board", ((SimpleValue)layout.GlobalVariables[2]).Value);

            // Strings keep their raw text, placeholders such as {Product} included, next to the
            // resource they name.
            Assert.Equal("{Product}.chm", layout.HelpFileName.BaseString);
            Assert.Equal("FullResource", layout.HelpFileName.Resource);
            Assert.Equal("TitleResource", layout.DialogTitle.Resource);
            Assert.Equal("Suffix", layout.DialogTitle.Variables[0].Id);
            // The title lists the data model paths it depends on for updates.
            Assert.Equal(@"Board\Serial", layout.DialogTitle.UpdateDependencies[0].Path);

            Category general = layout.Categories["General"];
            Assert.Equal(MergeType.MergeAlways, general.Merge);
            Assert.Equal(ExpandedMode.OnParentExpanded, general.Expand);
            Assert.Equal("CategoryName", general.Variables[0].Id);
            Assert.Equal("CategoryResource", general.Label.Resource);
            Assert.Equal("GeneralIcon", general.Icon.BaseString);
            Assert.Equal("CategoryResource", general.Description.Resource);
            Assert.Equal("42", general.HelpId.BaseString);
            // Plain gets FullResource as its label resource, the same resource the help file name
            // uses.
            Assert.Equal("FullResource", layout.Categories["Plain"].Label.Resource);

            InfoBar info = layout.InfoBars["Info"];
            Assert.Equal(2, info.InfoBarEntries.Count);
            Assert.Equal("Serial", info.InfoBarEntries[1].Label.BaseString);
            Assert.Equal("{Serial}", info.InfoBarEntries[1].Value.BaseString);

            PropertyGridType board = layout.PropertyGridTypes["Board"];
            Assert.Equal("General", board.Category);
            Assert.Equal("Local", board.Variables[0].Id);
            // Board has eleven entries: nine simple properties, one per control type, then a grid
            // type reference and a data model mapping.
            Assert.Equal(11, board.Entries.Count);
            SimpleProperty gain = (SimpleProperty)board.Entries[0];
            Assert.Equal(@"Board\Gain", gain.DataModelSource.Path);
            Assert.Equal("P", gain.Variables[0].Id);
            // The first display rule hides the property; the second makes it read-only in the
            // Online context.
            Assert.Equal(DisplaySwitches.Hide, gain.DisplayRules[0].DislpaySwitches);
            Assert.Equal("Online", gain.DisplayRules[1].DisplayContext);
            Assert.Equal(DisplaySwitches.ReadOnly, gain.DisplayRules[1].DislpaySwitches);
            Assert.Equal(DisplayValueUpdateType.Monitoring, gain.DisplayValue.UpdateType);
            Assert.Equal("F3", gain.DisplayValue.ValueFormatter.Format);
            // The filter map turns the text n/a into NaN; double.Equals counts NaN as equal to
            // itself, so this comparison can hold.
            Assert.Equal(double.NaN, gain.DisplayValue.ValueFormatter.FilterMap["n/a"]);
            Assert.Equal("0.5", ((RangeControl)gain.DisplayValue.Control).StepSize);
            Assert.Equal("Info", gain.InfoBarId);
            Assert.Equal("7", gain.HelpId.BaseString);

            ControlType[] kinds = { ControlType.UpDownControl, ControlType.ListBox, ControlType.Trackbar, ControlType.Checkbox,
                ControlType.RadioButton, ControlType.Textbox, ControlType.MultilineTextbox, ControlType.CustomActionButton, ControlType.CustomStringTextbox };
            // The first nine entries follow the order of the kinds array, with one control type
            // each.
            for (int i = 0; i < kinds.Length; i++)
            {
                Assert.Equal(kinds[i], ((SimpleProperty)board.Entries[i]).DisplayValue.Control.ControlType);
            }
            // Entry 2, the trackbar, is updated as dependent rather than monitored.
            Assert.Equal(DisplayValueUpdateType.Dependend, ((SimpleProperty)board.Entries[2]).DisplayValue.UpdateType);
            // Entry 7 is the custom action button, with its text, the EnableOnReadOnly flag and
            // the id of its action.
            CustomActionButtonControl button = (CustomActionButtonControl)((SimpleProperty)board.Entries[7]).DisplayValue.Control;
            Assert.Equal("Run", button.ButtonText);
            Assert.True(button.EnableOnReadOnly);
            Assert.Equal("Selftest", button.ActionSource.ActionId);
            // Entry 8 shows a value as text through a formatter and a parser, each named by action
            // id.
            CustomStringTextbox vector = (CustomStringTextbox)((SimpleProperty)board.Entries[8]).DisplayValue.Control;
            Assert.Equal("VectorStringFormatter", vector.Formatter.ActionId);
            Assert.Equal("VectorStringParser", vector.Parser.ActionId);
            PropertyGridTypeRef reference = (PropertyGridTypeRef)board.Entries[9];
            Assert.Equal("Channel", reference.PropertyGridId);
            Assert.Equal("Ref", reference.Variables[0].Id);
            DataModelMapping mapping = (DataModelMapping)board.Entries[10];
            Assert.Equal(@"Board\Extra", mapping.DataModelSource.Path);
            Assert.True(mapping.IncludeRoot);
            // Paths inside a grid type may hold placeholders such as {Channel}.
            Assert.Equal(@"Channels\{Channel}\Gain", ((SimpleProperty)layout.PropertyGridTypes["Channel"].Entries[0]).DataModelSource.Path);

            TreeItemType root = (TreeItemType)layout.TreeTypes["Main"].Root;
            Assert.Equal(ExpandedMode.Always, root.Expand);
            Assert.Equal("root", root.PreSelectId);
            Assert.Equal("TreeResource", root.Resource);
            Assert.Equal("TreeResource", root.Label.Resource);
            Assert.Equal("RootIcon", root.Icon.BaseString);
            Assert.Equal("RootDescription", root.Description.BaseString);
            Assert.Equal("3", root.HelpId.BaseString);
            Assert.Equal(2, root.ContextMenu.Count);
            Assert.Equal("Selftest", root.ContextMenu[0].ActionSource.ActionId);
            // The first menu item names a type for its action; the second gives only an action id,
            // so its TypeName is null.
            Assert.NotNull(root.ContextMenu[0].ActionSource.TypeName);
            Assert.Equal(@"Board\Selftest Result 1", root.ContextMenu[0].Sender.Path);
            Assert.Equal("TreeResource", root.ContextMenu[0].Label.Resource);
            Assert.Null(root.ContextMenu[1].ActionSource.TypeName);
            Assert.Equal("Reset", root.ContextMenu[1].ActionSource.ActionId);
            // A tree item's children are either item types written inline or TreeTypeRef
            // references by id that carry their own variables.
            TreeItemType child = (TreeItemType)root.SubTreeItemTypes[0];
            Assert.Equal(ExpandedMode.OnPreSelect, child.Expand);
            Assert.Equal("{Channel}", child.PreSelectId);
            Assert.Equal(DataModelElementType.All, ((DataModelWildcard)child.Variables[0]).ElementType);
            Assert.Equal("FullResource", child.Label.Resource);
            Assert.Equal("Sub", ((TreeTypeRef)root.SubTreeItemTypes[1]).Id);
            Assert.Equal("SubName", ((TreeTypeRef)root.SubTreeItemTypes[1]).Variables[0].Id);
            Assert.Equal(ExpandedMode.Never, ((TreeItemType)layout.TreeTypes["Sub"].Root).Expand);
            // The Virtual root is marked IsVirtual and refers to Main as its child; the root of
            // Alias is only a reference to Sub.
            TreeItemType virtualRoot = (TreeItemType)layout.TreeTypes["Virtual"].Root;
            Assert.True(virtualRoot.IsVirtual);
            Assert.Equal("Main", ((TreeTypeRef)virtualRoot.SubTreeItemTypes[0]).Id);
            Assert.Equal("Sub", ((TreeTypeRef)layout.TreeTypes["Alias"].Root).Id);

            // Mappings tie a tree type and its item types to property grid types; the Leaf item of
            // SubTree uses the grid type Included.
            Assert.Equal("Main", layout.TreeTypeMappings["MainTree"].TreeType);
            Assert.Equal("Channel", layout.TreeTypeMappings["MainTree"].ItemTypeMappings["Channel"].PropertyGridType);
            Assert.Equal("Included", layout.TreeTypeMappings["SubTree"].ItemTypeMappings["Leaf"].PropertyGridType);
        }

        [Fact]
        public void LooksUpFilesAndIncludesEachOnce()
        {
            // Missing file.
            Assert.Throws<InvalidLayoutException>(() => new LayoutParser("Missing.layout").Parse());
            // ".layout" suffix fallback.
            Assert.Equal("EmbeddedDomain", new LayoutParser("Embedded").Parse().TranslationDomain);
            // Full.layout includes Include.layout, which names Full.layout and itself again: each
            // file is read once, so its global variable is defined once.
            XmlLayout layout = new LayoutParser("Full.layout").Parse();
            // Assert.Single with an expected value passes only if exactly one id equals
            // FromInclude.
            Assert.Single(Ids(layout.GlobalVariables), "FromInclude");
            // Include.layout's domain comes after Full.layout's and is ignored; Full.layout's
            // "Included" overwrites the one Include.layout defined.
            Assert.Equal("FullDomain", layout.TranslationDomain);
            DataModelMapping mapping = (DataModelMapping)layout.PropertyGridTypes["Included"].Entries[0];
            Assert.Equal("Board", mapping.DataModelSource.Path);
        }

        [Fact]
        public void RefusesDuplicatesWithoutOverwrite()
        {
            // Each message names its cause: a variable defined twice, or a grid type defined again
            // without overwrite.
            InvalidLayoutException variable = Assert.Throws<InvalidLayoutException>(() => new LayoutParser("DuplicateVariable.layout").Parse());
            Assert.Contains("Twice", variable.Message);
            InvalidLayoutException gridType = Assert.Throws<InvalidLayoutException>(() => new LayoutParser("DuplicateGridType.layout").Parse());
            Assert.Contains("overwrite", gridType.Message);
        }

        [Fact]
        public void OpensEmbeddedLayoutsOnlyFromAssembliesWithTheSameKey()
        {
            Assert.Equal("EmbeddedDomain", new LayoutParser("embedded://Tests:Embedded.layout").Parse().TranslationDomain);
            // System.Xml is signed with another key.
            Assert.Throws<InvalidLayoutException>(() => new LayoutParser("embedded://System.Xml:Embedded.layout").Parse());
        }

        /// <summary>
        /// Collects variable ids in list order, so they can be compared with expected arrays.
        /// </summary>
        private static string[] Ids(IList<VariableDefinitionBase> variables)
        {
            List<string> ids = new List<string>();
            foreach (VariableDefinitionBase variable in variables)
            {
                ids.Add(variable.Id);
            }
            return ids.ToArray();
        }
    }
}
