/*
 * Checks how an opened sample program gets its texts, icons and values through the adapter's
 * translation context, with each test opening a fresh program through Sample. The tests cover
 * translated names and descriptions, fallbacks when no translation exists, the lookup order
 * between a domain resource and a label's own resource, refusal of unsupported properties, and the
 * controls chosen for enum and bool values.
 */
using Example;
using torneTec.Common.PropertyConfiguration.Adapter;
using torneTec.Common.PropertyConfiguration.Controls;
using torneTec.HostCoreServer.DataModelDisplay;
using torneTec.HostCoreServer.Translation;
using Xunit;

namespace Tests
{
    /// <summary>Texts, icons and values through the translation context.</summary>
    public class TranslationTests
    {
        [Fact]
        public void TranslatesTreeNodesAndCategoriesFromTheLayoutsResource()
        {
            Program program = Sample.Open();
            TreeNodeItem root = (TreeNodeItem)program.Dialog.Root;
            Assert.Equal("The I/O board under test", root.Description);
            // Index 0 points into the adapter's image list, which holds exactly one image after
            // opening.
            Assert.Equal(0, root.ImageIndex);
            Assert.Equal(1, program.Adapter.Images.Images.Count);
            Assert.Equal("All channels", ((TreeNodeItem)root.TreeNodeItems[0]).DisplayName);
            PropertyNode general = (PropertyNode)root.PropertyNodes[0];
            Assert.Equal("General settings", general.DisplayName);
            Assert.Equal("Identity and settings of the board", general.Description);
            // A category with no icon reports -1.
            Assert.Equal(-1, general.ImageIndex);
            // No translation: the label's key and an empty description.
            TreeNodeItem station = (TreeNodeItem)root.TreeNodeItems[1];
            Assert.Equal("Station of Ann", station.DisplayName);
            Assert.Equal(string.Empty, station.Description);
            Assert.Equal(-1, station.ImageIndex);
        }

        [Fact]
        public void SearchesTheDomainResourceBeforeTheLabelsOwn()
        {
            TreeNodeItem root = (TreeNodeItem)Sample.Open("Translated.layout", null, null).Dialog.Root;
            // The display name comes from the domain resource.
            Assert.Equal("Domain root", root.DisplayName);
            // The description comes from the label's own resource, so the lookup falls back per
            // text rather than per item.
            Assert.Equal("Root from labels", root.Description);
            Assert.Equal("Label values", ((PropertyNode)root.PropertyNodes[0]).DisplayName);
            Assert.Equal("Values from labels", ((PropertyNode)root.PropertyNodes[0]).Description);
            TreeNodeItem child = (TreeNodeItem)root.TreeNodeItems[0];
            Assert.Equal("Child", child.DisplayName);
            // With no translation at all, the description is empty rather than null.
            Assert.Equal(string.Empty, child.Description);
        }

        [Fact]
        public void TreeItemTranslatorRefusesPropertiesItDoesNotSupport()
        {
            Program program = Sample.Open();
            // Value is not a translatable property for tree items, so the translator throws
            // instead of returning a text.
            Assert.Throws<PropertyNotSupportedException>(() => program.Adapter.TranslationContext.Translate(program.Dialog.Root, TranslatableProperty.Value));
        }

        [Fact]
        public void ShowsEnumsThroughTheirValueMapAndBoolsAsBools()
        {
            // Preselecting "Channel 1" makes its properties, such as Mode and Active, reachable
            // through FindProperty.
            Program program = Sample.Open("Sample.layout", "Channel 1", null);
            AdapterPropertyValue mode = (AdapterPropertyValue)program.FindProperty("Mode");
            Assert.Equal("Input", mode.Value);
            // The list box shows the value map's texts in its order, not the enum member names'
            // raw values.
            Assert.Equal(new[] { "Off", "Input", "Output" }, ((PropertyListboxCtrl)mode.PropertyControl).DisplayValues);
            Assert.True(program.Dialog.Edit(mode, "Output"));
            // Editing with the display text "Output" stores the enum member ChannelMode.Output as
            // the working value, not the string.
            Assert.Equal(ChannelMode.Output, mode.WorkingValue.Value);

            PropertyValue active = program.FindProperty("Active");
            // The value is the boxed bool true, not a text, and it gets a checkbox control.
            Assert.Equal(true, active.Value);
            Assert.IsType<PropertyCheckboxCtrl>(active.PropertyControl);
        }
    }
}
