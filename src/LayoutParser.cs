/*
 * Reads an XML layout description into one shared XmlLayout model holding settings, global
 * variables, categories, info bars, property grid types, tree types and tree type mappings. Parse
 * opens the source, either as a resource embedded in an assembly with the same public key token as
 * this one or as a file from the lookup directories, then checks the top-level sections one after
 * another in a fixed order. Each matched section goes to a Parse method through ReadSubtree, and
 * Skip then moves on to the next sibling. Include elements start child parsers that share the same
 * XmlLayout and parsedFiles list, so included layouts add to the same model and each source string
 * is parsed once. Sections are matched only in that fixed order, so a section placed before one
 * that precedes it in the checks is never read.
 */
using torneTec.HostCoreServer.DataModelDisplay.Xml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;

namespace torneTec.HostCoreServer.DataModelDisplay
{
    /// <summary>
    /// One instance parses one source. Parse records the source in parsedFiles and writes into
    /// xmlLayout, and that layout object is shared with every parser created for an include.
    /// </summary>
    internal class LayoutParser
    {
        private const string XML_SCHEMA = "PGDialogStructure.xsd";
        private const string EMBEDDED_RESOURCE_PREFIX = "embedded://";
        /// <summary>
        /// OpenLayoutFile appends this only on its second pass, after the exact file name was not
        /// found in any lookup directory.
        /// </summary>
        private const string LAYOUT_FILE_SUFFIX = ".layout";

        /// <summary>
        /// Read once when the type is initialised. IsTornetecSigned compares an assembly's token
        /// against it before a resource embedded in that assembly may be opened.
        /// </summary>
        private static readonly byte[] tornetecKeyToken = Assembly.GetExecutingAssembly().GetName().GetPublicKeyToken();

        //Warning! changes to the lookupDirectories might introduce security vulnerabilities!
        //all entries have to reference paths relative to the executing directory or point to it!
        private static List<string> lookupDirectories = new List<string>(new string[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory,@"..\Plugins"),
        AppDomain.CurrentDomain.BaseDirectory});

        private string source;
        /// <summary>
        /// Every parser in an include chain holds this same object, so all sections from all
        /// included files end up in one model.
        /// </summary>
        private XmlLayout xmlLayout;
        /// <summary>
        /// Shared by the whole include chain. It holds every source already started, so cyclic
        /// includes stop.
        /// </summary>
        private List<string> parsedFiles;

        /// <summary>
        /// Default resource for strings that name none. It is inherited from the including parser
        /// and replaced once a top-level Resource element is read.
        /// </summary>
        private string localResource;

        /// <summary>
        /// Static cache shared by all instances. It is created the first time GetReaderSettings is
        /// called.
        /// </summary>
        private static XmlReaderSettings readerSettings;

        /// <summary>
        /// Root parser: it starts a new model and a new list of parsed sources.
        /// </summary>
        public LayoutParser(string source)
        {
            this.source = source;
            this.xmlLayout = new XmlLayout();
            this.parsedFiles = new List<string>();
        }

        /// <summary>
        /// Include parser: it keeps the parent's model and source list, so its sections merge into
        /// the parent's layout. parentResource seeds localResource, so strings in the included file
        /// default to the including file's resource until that file declares its own.
        /// </summary>
        protected LayoutParser(string source, string parentResource, ref XmlLayout layout, ref List<string> parsedFiles)
        {
            this.source = source;
            this.parsedFiles = parsedFiles;
            this.xmlLayout = layout;
            this.localResource = parentResource;
        }

        /// <summary>
        /// Comments, processing instructions and whitespace are dropped, so every Read in this
        /// class lands on an element or end element. The name checks throughout depend on this.
        /// CloseInput makes disposing the reader close the stream as well.
        /// </summary>
        private static XmlReaderSettings GetReaderSettings()
        {
            if (readerSettings == null)
            {
                readerSettings = new XmlReaderSettings();
                readerSettings.CloseInput = true;
                readerSettings.IgnoreComments = true;
                readerSettings.IgnoreProcessingInstructions = true;
                readerSettings.IgnoreWhitespace = true;
            }
            return readerSettings;
        }

        internal XmlLayout Parse()
        {
            // Recorded before the stream is opened. A file that includes itself, directly or
            // through a chain, is therefore already listed when ParseIncludes reaches that
            // include.
            this.parsedFiles.Add(this.source);
            using (Stream stream = OpenLayout(this.source))
            {
                // OpenLayout returns null when no lookup directory has the file, when the embedded
                // assembly carries a different key token, or when the assembly lacks the named
                // resource.
                if (stream == null)
                {
                    throw new InvalidLayoutException("Unable to load layout: " + this.source);
                }
                using (XmlReader reader = (XmlReader.Create(stream, GetReaderSettings())))
                {
                    // MoveToContent stops on the root element. Read then steps to its first child,
                    // which is where the section checks start.
                    reader.MoveToContent();
                    reader.Read();
                    if (reader.Name == "Settings")
                    {
                        // Same pattern as every section below: the section's method consumes a
                        // subtree reader, and Skip advances the outer reader so the next name
                        // check sees the following sibling.
                        ParseSettings(reader.ReadSubtree());
                        reader.Skip();
                    }
                    if (reader.Name == "GlobalVariables")
                    {
                        IList<VariableDefinitionBase> vars = ParseVariables(reader.ReadSubtree());

                        // Each variable is checked against every global collected so far. That
                        // includes globals from the including file, because a parent reads
                        // GlobalVariables before its Includes. It also includes earlier entries of
                        // this same list. Two SimpleValue entries with id "x" make the second one
                        // throw.
                        foreach (var var in vars)
                        {
                            //throw exceptions for variables with the same name
                            string id = var.Id;
                            foreach (VariableDefinitionBase existingGV in xmlLayout.GlobalVariables)
                            {
                                if (existingGV.Id == id)
                                {
                                    throw new InvalidLayoutException("A global variable with ID '" + id + "' has already been defined.");
                                }
                            }
                            xmlLayout.GlobalVariables.Add(var);
                        }
                        reader.Skip();
                    }
                    if (reader.Name == "Resource")
                    {
                        // ReadElementString already moves past the whole element, so no Skip
                        // follows. Because it is read here, HelpFile and DialogTitle below can
                        // fall back to it.
                        localResource = reader.ReadElementString().Trim();
                    }
                    if (reader.Name == "TranslationDomain")
                    {
                        string translationDomain = reader.ReadElementString().Trim();
                        // Only the first domain is kept. A parent reads its own TranslationDomain
                        // before its Includes, so the including file's value wins over any
                        // included file's value.
                        if (String.IsNullOrEmpty(xmlLayout.TranslationDomain))
                        {
                            xmlLayout.TranslationDomain = translationDomain;
                        }
                    }
                    if (reader.Name == "HelpFile")
                    {
                        xmlLayout.HelpFileName = ParseComplexDataModelString(reader.ReadSubtree());
                        // If the HelpFile string names no resource, it takes the resource declared
                        // above or the inherited one.
                        if (String.IsNullOrEmpty(xmlLayout.HelpFileName.Resource))
                        {
                            xmlLayout.HelpFileName.Resource = localResource;
                        }
                        reader.Skip();
                    }
                    if (reader.Name == "DialogTitle")
                    {
                        xmlLayout.DialogTitle = ParseComplexDataModelString(reader.ReadSubtree());
                        if (String.IsNullOrEmpty(xmlLayout.DialogTitle.Resource))
                        {
                            xmlLayout.DialogTitle.Resource = localResource;
                        }
                        reader.Skip();
                    }
                    if (reader.Name == "Includes")
                    {
                        // Includes are processed before this file's Categories, InfoBars and
                        // types. Included definitions therefore enter the model first, and this
                        // file's PropertyGridTypes with overwrite can replace them.
                        ParseIncludes(reader.ReadSubtree());
                        reader.Skip();
                    }
                    if (reader.Name == "Categories")
                    {
                        ParseCategories(reader.ReadSubtree());
                        reader.Skip();
                    }

                    if (reader.Name == "InfoBars")
                    {
                        ParseInfoBars(reader.ReadSubtree());
                        reader.Skip();
                    }

                    if (reader.Name == "PropertyGridTypes")
                    {
                        ParsePropertyGridTypes(reader.ReadSubtree());
                        reader.Skip();
                    }
                    if (reader.Name == "TreeTypes")
                    {
                        ParseTreeTypes(reader.ReadSubtree());
                        reader.Skip();
                    }
                    if (reader.Name == "TreeTypeMappings")
                    {
                        ParseTreeTypeMappings(reader.ReadSubtree());
                        reader.Skip();
                    }
                }
                return xmlLayout;
            }
        }

        /// <summary>
        /// Walks every node of the Includes subtree and acts on each Include start tag. The config
        /// attribute names the source to load.
        /// </summary>
        private void ParseIncludes(XmlReader reader)
        {
            while (reader.Read() == true)
            {
                if (reader.Name == "Include" && reader.IsStartElement())
                {
                    String includeLayout = reader.GetAttribute("config");
                    // This is an exact string match, so "Main" and "Main.layout" count as
                    // different entries even when they open the same file.
                    if (parsedFiles.Contains(includeLayout) == false)
                    {
                        LayoutParser includeParser = new LayoutParser(includeLayout, localResource, ref xmlLayout, ref parsedFiles);
                        // The return value is not needed, because the child parser writes into the
                        // shared xmlLayout.
                        includeParser.Parse();
                    }
                }
            }
        }

        /// <summary>
        /// The first Read lands on Settings and the second on its first child. The three switches
        /// are optional but must appear in the order shown. Each is taken to be an empty element,
        /// so a single Read reaches the next sibling.
        /// </summary>
        private void ParseSettings(XmlReader reader)
        {
            reader.Read();
            reader.Read();
            if (reader.Name == "ProxyEvents")
            {
                string enabled = reader.GetAttribute("enabled");
                // Only "true" or "1" turn the switch on. Any other value, or a missing attribute,
                // sets false. An included file's Settings are read after the parent's, so a switch
                // it contains replaces the parent's setting.
                if (enabled == "true" || enabled == "1")
                {
                    xmlLayout.UseProxyEvents = true;
                }
                else
                {
                    xmlLayout.UseProxyEvents = false;
                }
                reader.Read();
            }
            if (reader.Name == "RefreshEvents")
            {
                string enabled = reader.GetAttribute("enabled");
                if (enabled == "true" || enabled == "1")
                {
                    xmlLayout.UseRefreshEvents = true;
                }
                else
                {
                    xmlLayout.UseRefreshEvents = false;
                }
                reader.Read();
            }
            if (reader.Name == "ForcedCheckMode")
            {
                string enabled = reader.GetAttribute("enabled");
                if (enabled == "true" || enabled == "1")
                {
                    xmlLayout.ForcedCheckMode = true;
                }
                else
                {
                    xmlLayout.ForcedCheckMode = false;
                }
                reader.Read();
            }
        }

        /// <summary>
        /// ReadToDescendant moves to the first Category. After the last one is skipped, the reader
        /// stands on the closing Categories tag, whose name ends the loop. With no Category at all,
        /// the loop does not run.
        /// </summary>
        private void ParseCategories(XmlReader reader)
        {
            reader.ReadToDescendant("Category");
            while (reader.Name == "Category")
            {
                ParseCategory(reader.ReadSubtree());
                reader.Skip();
            }
        }

        /// <summary>
        /// Attributes are read on the Category element itself, and the second Read steps to its
        /// first child. Children are matched in the order Variables, Resource, Label, Icon,
        /// Description, HelpId.
        /// </summary>
        private void ParseCategory(XmlReader reader)
        {
            reader.Read();
            Category category = new Category(reader.GetAttribute("id"));
            if (reader.GetAttribute("merge") != null)
            {
                // Enum.Parse matches case-sensitively and throws ArgumentException for a name that
                // is not a MergeType member. The same holds for expand and ExpandedMode.
                category.Merge = (MergeType)Enum.Parse(typeof(MergeType), reader.GetAttribute("merge"));
            }
            if (reader.GetAttribute("expand") != null)
            {
                category.Expand = (ExpandedMode)Enum.Parse(typeof(ExpandedMode), reader.GetAttribute("expand"));
            }
            reader.Read();
            // A local copy, so a category's own Resource applies only to this category and leaves
            // localResource unchanged for later elements.
            string categoryResource = localResource;
            if (reader.Name == "Variables")
            {
                category.Variables = ParseVariables(reader.ReadSubtree());
                reader.Skip();
            }
            if (reader.Name == "Resource")
            {
                categoryResource = reader.ReadElementString().Trim();
            }
            if (reader.Name == "Label")
            {
                category.Label = ParseComplexDataModelString(reader.ReadSubtree());
                if (String.IsNullOrEmpty(category.Label.Resource))
                {
                    category.Label.Resource = categoryResource;
                }
                reader.Skip();
            }
            if (reader.Name == "Icon")
            {
                category.Icon = ParseComplexDataModelString(reader.ReadSubtree());
                if (String.IsNullOrEmpty(category.Icon.Resource))
                {
                    // Icon, Description and HelpId fall back to the Label's resolved resource, not
                    // to categoryResource. For example, if Label names resource "A" and the
                    // category's Resource is "B", an Icon without a resource gets "A".
                    category.Icon.Resource = category.Label.Resource;
                }
                reader.Skip();
            }
            if (reader.Name == "Description")
            {
                category.Description = ParseComplexDataModelString(reader.ReadSubtree());
                if (String.IsNullOrEmpty(category.Description.Resource))
                {
                    category.Description.Resource = category.Label.Resource;
                }
                reader.Skip();
            }
            if (reader.Name == "HelpId")
            {
                category.HelpId = ParseComplexDataModelString(reader.ReadSubtree());
                if (String.IsNullOrEmpty(category.HelpId.Resource))
                {
                    category.HelpId.Resource = category.Label.Resource;
                }
                reader.Skip();
            }
            xmlLayout.Categories.Add(category.Id, category);
        }

        private void ParseInfoBars(XmlReader reader)
        {
            reader.ReadToDescendant("InfoBar");
            while (reader.Name == "InfoBar")
            {
                ParseInfoBar(reader.ReadSubtree());
                reader.Skip();
            }
        }

        /// <summary>
        /// The first Read lands on InfoBar and the second on its first child. That child is taken
        /// as the entries container, whatever its name.
        /// </summary>
        private void ParseInfoBar(XmlReader reader)
        {
            reader.Read();
            InfoBar infoBar = new InfoBar(reader.GetAttribute("id"));
            reader.Read();
            // The entries come from the subtree of the element at the current position, and Skip
            // then leaves it.
            infoBar.InfoBarEntries = ParseInfoBarEntries(reader.ReadSubtree());
            reader.Skip();
            xmlLayout.InfoBars.Add(infoBar.Id, infoBar);
        }

        private IList<InfoBarEntry> ParseInfoBarEntries(XmlReader reader)
        {
            IList<InfoBarEntry> ibEntries = new List<InfoBarEntry>();
            reader.ReadToDescendant("InfoBarEntry");
            while (reader.Name == "InfoBarEntry")
            {
                ibEntries.Add(ParseInfoBarEntry(reader.ReadSubtree()));
                reader.Skip();
            }
            return ibEntries;
        }

        /// <summary>
        /// The entry's children are positional: the first Label is the label, and whatever sibling
        /// element follows it becomes the value. The value's own baseString attribute and children
        /// are read from that sibling.
        /// </summary>
        private InfoBarEntry ParseInfoBarEntry(XmlReader reader)
        {
            InfoBarEntry ibEntry = new InfoBarEntry();
            reader.ReadToDescendant("Label");
            ibEntry.Label = ParseComplexDataModelString(reader.ReadSubtree());
            reader.Skip();
            ibEntry.Value = ParseComplexDataModelString(reader.ReadSubtree());
            reader.Skip();
            return ibEntry;
        }

        private void ParsePropertyGridTypes(XmlReader reader)
        {
            reader.ReadToDescendant("PropertyGridType");
            while (reader.Name == "PropertyGridType")
            {
                ParsePropertyGridType(reader.ReadSubtree());
                reader.Skip();
            }
        }

        /// <summary>
        /// The id and overwrite attributes are read on the PropertyGridType element. Children are
        /// then matched in the order Variables, CategoryRef, PropertyGridEntries.
        /// </summary>
        private void ParsePropertyGridType(XmlReader reader)
        {
            reader.Read();
            PropertyGridType pgt = new PropertyGridType(reader.GetAttribute("id"));

            bool overWrite = false;
            string sOverWrite = reader.GetAttribute("overwrite");
            if (!String.IsNullOrEmpty(sOverWrite) && sOverWrite == "true" || sOverWrite == "1")
            {
                overWrite = true;
            }

            reader.Read();
            if (reader.Name == "Variables")
            {
                pgt.Variables = ParseVariables(reader.ReadSubtree());
                reader.Skip();
            }
            if (reader.Name == "CategoryRef")
            {
                pgt.Category = reader.GetAttribute("category");
                reader.Skip();
            }
            if (reader.Name == "PropertyGridEntries")
            {
                pgt.Entries = ParsePropertyGridEntries(reader.ReadSubtree());
                reader.Skip();
            }

            // The duplicate check runs after the children are parsed. An id already in the model,
            // for example from an included file, throws unless overwrite was set.
            if (!overWrite && xmlLayout.PropertyGridTypes.ContainsKey(pgt.Id))
            {
                throw new InvalidLayoutException("A PropertyGridType with ID '" + pgt.Id + "' has already been defined. Use the overwrite attribute, if overwriting was intended.");
            }

            // The indexer adds the type, or replaces the existing entry when overwrite was set.
            xmlLayout.PropertyGridTypes[pgt.Id] = pgt;
        }

        /// <summary>
        /// The two Reads move to the container and then to its first child. Entries keep document
        /// order, and the loop stops at the first element whose name is not one of the four listed.
        /// </summary>
        private List<PropertyGridEntryBase> ParsePropertyGridEntries(XmlReader reader)
        {
            reader.Read();
            reader.Read();
            List<PropertyGridEntryBase> entries = new List<PropertyGridEntryBase>();
            while (reader.Name == "PropertyGridTypeRef" || reader.Name == "Property" || reader.Name == "GroupedProperty" || reader.Name == "DataModelMapping")
            {
                if (reader.Name == "PropertyGridTypeRef" && reader.IsStartElement())
                {
                    entries.Add(ParsePropertyGridTypeRef(reader.ReadSubtree()));
                }
                else if (reader.Name == "Property" && reader.IsStartElement())
                {
                    entries.Add(ParseProperty(reader.ReadSubtree()));
                }
                else if (reader.Name == "DataModelMapping" && reader.IsStartElement())
                {
                    entries.Add(ParseDataModelMapping(reader.ReadSubtree()));
                }
                reader.Skip();
            }
            return entries;
        }

        /// <summary>
        /// The referenced type is kept only as its id string. Any Variables child supplies values
        /// for that reference.
        /// </summary>
        private static PropertyGridTypeRef ParsePropertyGridTypeRef(XmlReader reader)
        {
            reader.Read();
            PropertyGridTypeRef pgtr = new PropertyGridTypeRef(reader.GetAttribute("propertyGridType"));

            reader.Read();
            if (reader.Name == "Variables")
            {
                pgtr.Variables = ParseVariables(reader.ReadSubtree());
                reader.Skip();
            }
            return pgtr;
        }

        /// <summary>
        /// The context and path attributes locate the data model element. Children are matched in
        /// the order Variables, DisplayRules, Value, InfoBarRef, HelpId. HelpId keeps whatever
        /// Resource it names, and nothing fills in a default here.
        /// </summary>
        private SimpleProperty ParseProperty(XmlReader reader)
        {
            reader.Read();
            SimpleProperty prop = new SimpleProperty(reader.GetAttribute("context"), reader.GetAttribute("path"));
            reader.Read();

            if (reader.Name == "Variables")
            {
                prop.Variables = ParseVariables(reader.ReadSubtree());
                reader.Skip();
            }
            if (reader.Name == "DisplayRules")
            {
                prop.DisplayRules = ParseDisplayRules(reader.ReadSubtree());
                reader.Skip();
            }
            if (reader.Name == "Value")
            {
                prop.DisplayValue = ParseDisplayValue(reader.ReadSubtree());
                reader.Skip();
            }
            if (reader.Name == "InfoBarRef")
            {
                prop.InfoBarId = reader.GetAttribute("infoBar");
                reader.Skip();
            }
            if (reader.Name == "HelpId")
            {
                prop.HelpId = ParseComplexDataModelString(reader.ReadSubtree());
                reader.Skip();
            }
            return prop;
        }

        private IList<DisplayRule> ParseDisplayRules(XmlReader reader)
        {
            List<DisplayRule> displayRules = new List<DisplayRule>();
            // Same loop shape as ParseCategories: it stops when the reader reaches the closing
            // DisplayRules tag.
            reader.ReadToDescendant("DisplayRule");
            while (reader.Name == "DisplayRule")
            {
                displayRules.Add(ParseDisplayRule(reader.ReadSubtree()));
                reader.Skip();
            }
            return displayRules;
        }

        private DisplayRule ParseDisplayRule(XmlReader reader)
        {
            reader.Read();
            DisplayRule dr = new DisplayRule(reader.GetAttribute("displayContext"));
            reader.Read();
            // The switch is assigned, not combined. If both ReadOnly and Hide are present, Hide is
            // read last and its value is the one kept.
            if (reader.Name == "ReadOnly")
            {
                dr.DislpaySwitches = DisplaySwitches.ReadOnly;
                reader.Skip();
            }
            if (reader.Name == "Hide")
            {
                dr.DislpaySwitches = DisplaySwitches.Hide;
                reader.Skip();
            }
            return dr;
        }

        private static DisplayValue ParseDisplayValue(XmlReader reader)
        {
            reader.Read();
            DisplayValue dv = new DisplayValue();
            // Never is the default when the update attribute is absent. A present attribute must
            // equal a DisplayValueUpdateType member name, or Enum.Parse throws.
            dv.UpdateType = DisplayValueUpdateType.Never;
            if (reader.GetAttribute("update") != null)
            {
                dv.UpdateType = (DisplayValueUpdateType)Enum.Parse(typeof(DisplayValueUpdateType), reader.GetAttribute("update"));
            }
            reader.Read();
            if (reader.Name == "DoubleFormatter")
            {
                int digits;
                // A missing or non-integer digits attribute becomes -1. For example, digits="3"
                // gives 3 and digits="x" gives -1. Either way the value is passed to the formatter
                // as is.
                if (!Int32.TryParse(reader.GetAttribute("digits"), out digits))
                {
                    digits = -1;
                }
                String nanString = reader.GetAttribute("stringNaN");
                dv.ValueFormatter = new DoubleValueFormatter(digits, nanString);
                reader.Skip();
            }
            if (reader.Name == "Control")
            {
                dv.Control = ParseControl(reader.ReadSubtree());
                reader.Skip();
            }
            return dv;
        }

        /// <summary>
        /// The first Read lands on Control and the second on the control kind element. That
        /// element's name is parsed straight into ControlType, so the accepted names must equal the
        /// enum member names. An unrecognised kind leaves control null.
        /// </summary>
        private static Control ParseControl(XmlReader reader)
        {
            reader.Read();
            reader.Read();
            Control control = null;
            if (reader.Name == "ListBox" || reader.Name == "RadioButton" || reader.Name == "Checkbox" || reader.Name == "Textbox" || reader.Name == "MultilineTextbox")
            {
                control = new Control((ControlType)Enum.Parse(typeof(ControlType), reader.Name));
            }
            else if (reader.Name == "UpDownControl" || reader.Name == "Trackbar")
            {
                RangeControl rangeControl = new RangeControl((ControlType)Enum.Parse(typeof(ControlType), reader.Name));
                rangeControl.StepSize = reader.GetAttribute("stepSize");
                control = rangeControl;
            }
            else if (reader.Name == "CustomActionButton")
            {
                string buttonLabel = reader.GetAttribute("buttonText");
                bool enableOnReadOnly = false;
                string enableString = reader.GetAttribute("enableOnReadOnly");
                // As with the other flags in this class, only "true" or "1" give true.
                if (enableString == "true" || enableString == "1")
                {
                    enableOnReadOnly = true;
                }
                CustomActionButtonControl customActionButton = new CustomActionButtonControl(buttonLabel, enableOnReadOnly);
                // Moves to the button's first child, which is read as the action definition.
                reader.Read();
                customActionButton.ActionSource = ParseCustomAction(reader.ReadSubtree());
                reader.Skip();
                control = customActionButton;
            }
            else if (reader.Name == "CustomStringTextbox")
            {
                CustomStringTextbox customText = new CustomStringTextbox();
                // The two children are positional: the first becomes the formatter and the next
                // sibling the parser, whatever their element names.
                reader.Read();
                customText.Formatter = ParseCustomAction(reader.ReadSubtree());
                reader.Skip();
                customText.Parser = ParseCustomAction(reader.ReadSubtree());
                reader.Skip();
                control = customText;
            }
            // Moves the reader past the control kind element before returning.
            reader.Skip();
            return control;
        }

        /// <summary>
        /// Only the attributes are read. IncludeRoot starts as false from the constructor and is
        /// set only when the includeRoot attribute is present, true for "true" or "1".
        /// </summary>
        private static PropertyGridEntryBase ParseDataModelMapping(XmlReader reader)
        {
            reader.Read();
            DataModelMapping dmm = new DataModelMapping(reader.GetAttribute("context"), reader.GetAttribute("rootNode"), false);
            if (reader.GetAttribute("includeRoot") != null)
            {
                bool includeRoot = false;
                string includeRootString = reader.GetAttribute("includeRoot");
                if (includeRootString == "true" || includeRootString == "1")
                {
                    includeRoot = true;
                }
                dmm.IncludeRoot = includeRoot;
            }
            return dmm;
        }

        /// <summary>
        /// The closing loop works like the other section loops. The final Read moves one node
        /// further once the loop has ended.
        /// </summary>
        private void ParseTreeTypes(XmlReader reader)
        {
            reader.ReadToDescendant("TreeType");
            while (reader.Name == "TreeType")
            {
                ParseTreeType(reader.ReadSubtree());
                reader.Skip();
            }
            reader.Read();
        }

        /// <summary>
        /// The root is exactly one child: a TreeItemType, a TreeTypeRef or a VirtualRoot. The tree
        /// type is then registered under its id attribute.
        /// </summary>
        private void ParseTreeType(XmlReader reader)
        {
            reader.Read();
            TreeType treeType = new TreeType(reader.GetAttribute("id"));
            reader.Read();
            if (reader.Name == "TreeItemType")
            {
                treeType.Root = ParseTreeItemType(reader.ReadSubtree());
            }
            else if (reader.Name == "TreeTypeRef")
            {
                treeType.Root = ParseTreeTypeRef(reader.ReadSubtree());
            }
            else if (reader.Name == "VirtualRoot")
            {
                treeType.Root = ParseVirtualTreeItem(reader.ReadSubtree());
            }
            xmlLayout.TreeTypes.Add(treeType.Id, treeType);
            reader.Skip();
        }

        /// <summary>
        /// Two Reads reach the first child of the TreeItemTypes container. Items and type
        /// references keep document order. Nested items recurse through ParseTreeItemType, which
        /// calls this method again for deeper levels.
        /// </summary>
        private IList<TreeEntryBase> ParseTreeItemTypes(XmlReader reader)
        {
            reader.Read();
            reader.Read();
            List<TreeEntryBase> treeItemTypes = new List<TreeEntryBase>();
            while (reader.Name == "TreeItemType" || reader.Name == "TreeTypeRef")
            {
                if (reader.Name == "TreeItemType")
                {
                    treeItemTypes.Add(ParseTreeItemType(reader.ReadSubtree()));
                }
                else if (reader.Name == "TreeTypeRef")
                {
                    treeItemTypes.Add(ParseTreeTypeRef(reader.ReadSubtree()));
                }
                reader.Skip();
            }
            return treeItemTypes;
        }

        private TreeItemType ParseTreeItemType(XmlReader reader)
        {
            reader.Read();
            // Expand defaults to Always and is replaced only when an expand attribute is present.
            TreeItemType treeItemType = new TreeItemType(reader.GetAttribute("id"), ExpandedMode.Always, reader.GetAttribute("preSelectId"));
            if (reader.GetAttribute("expand") != null)
            {
                treeItemType.Expand = (ExpandedMode)Enum.Parse(typeof(ExpandedMode), reader.GetAttribute("expand"));
            }
            reader.Read();
            if (reader.Name == "Variables")
            {
                treeItemType.Variables = ParseVariables(reader.ReadSubtree());
                reader.Skip();
            }
            // Each item starts from localResource, not from its parent item's resource. For
            // example, under a parent with Resource "R1", a child without its own Resource gets
            // the file's resource.
            treeItemType.Resource = localResource;
            if (reader.Name == "Resource")
            {
                treeItemType.Resource = reader.ReadElementString().Trim();
            }
            if (reader.Name == "Label")
            {
                treeItemType.Label = ParseComplexDataModelString(reader.ReadSubtree());
                if (String.IsNullOrEmpty(treeItemType.Label.Resource))
                {
                    // Label, Icon, Description, HelpId and context menu labels that name no
                    // resource all fall back to this item's resource.
                    treeItemType.Label.Resource = treeItemType.Resource;
                }
                reader.Skip();
            }
            if (reader.Name == "Icon")
            {
                treeItemType.Icon = ParseComplexDataModelString(reader.ReadSubtree());
                if (String.IsNullOrEmpty(treeItemType.Icon.Resource))
                {
                    treeItemType.Icon.Resource = treeItemType.Resource;
                }
                reader.Skip();
            }
            if (reader.Name == "Description")
            {
                treeItemType.Description = ParseComplexDataModelString(reader.ReadSubtree());
                if (String.IsNullOrEmpty(treeItemType.Description.Resource))
                {
                    treeItemType.Description.Resource = treeItemType.Resource;
                }
                reader.Skip();
            }
            if (reader.Name == "HelpId")
            {
                treeItemType.HelpId = ParseComplexDataModelString(reader.ReadSubtree());
                if (String.IsNullOrEmpty(treeItemType.HelpId.Resource))
                {
                    treeItemType.HelpId.Resource = treeItemType.Resource;
                }
                reader.Skip();
            }
            if (reader.Name == "ContextMenu")
            {
                List<ContextMenuEntry> contextMenu = ParseContextMenu(reader.ReadSubtree());
                foreach (ContextMenuEntry entry in contextMenu)
                {
                    if (String.IsNullOrEmpty(entry.Label.Resource))
                    {
                        entry.Label.Resource = treeItemType.Resource;
                    }
                }
                treeItemType.ContextMenu = contextMenu;
                reader.Skip();
            }
            if (reader.Name == "TreeItemTypes")
            {
                treeItemType.SubTreeItemTypes = ParseTreeItemTypes(reader.ReadSubtree());
                reader.Skip();
            }
            return treeItemType;
        }

        /// <summary>
        /// Each ContextMenuEntry is positional. Its first child is the label, the next sibling the
        /// action, and the one after that supplies the sender's context and path attributes.
        /// </summary>
        private static List<ContextMenuEntry> ParseContextMenu(XmlReader reader)
        {
            reader.Read();
            List<ContextMenuEntry> contextMenu = new List<ContextMenuEntry>();
            reader.Read();
            if (reader.Name == "ContextMenuEntries")
            {
                // Steps into the first ContextMenuEntry. The loop ends when the reader reaches an
                // element of another name, such as the closing ContextMenuEntries tag.
                reader.Read();
                while (reader.Name == "ContextMenuEntry")
                {
                    reader.Read();
                    ContextMenuEntry entry = new ContextMenuEntry();
                    entry.Label = ParseComplexDataModelString(reader.ReadSubtree());
                    reader.Skip();
                    entry.ActionSource = ParseCustomAction(reader.ReadSubtree());
                    reader.Skip();
                    DataModelSource sender = new DataModelSource(reader.GetAttribute("context"), reader.GetAttribute("path"));
                    entry.Sender = sender;
                    reader.Skip();
                    contextMenu.Add(entry);
                    // After the third child is skipped, this Skip moves past the entry's closing
                    // tag to the next entry or to the end of the container.
                    reader.Skip();
                }
                reader.Skip();
            }
            return contextMenu;
        }

        private static TreeTypeRef ParseTreeTypeRef(XmlReader reader)
        {
            reader.Read();
            // The referenced tree type is stored as its id. Optional Variables pass values to that
            // reference.
            TreeTypeRef ttr = new TreeTypeRef(reader.GetAttribute("treeType"));
            reader.Read();
            if (reader.Name == "Variables")
            {
                ttr.Variables = ParseVariables(reader.ReadSubtree());
                reader.Skip();
            }
            return ttr;
        }

        private TreeItemType ParseVirtualTreeItem(XmlReader reader)
        {
            reader.Read();
            // The virtual root has an empty id and only TreeItemTypes children. It carries no
            // label, resource or menu.
            TreeItemType virtualTI = new TreeItemType(string.Empty, true);
            reader.Read();
            if (reader.Name == "TreeItemTypes")
            {
                virtualTI.SubTreeItemTypes = ParseTreeItemTypes(reader.ReadSubtree());
                reader.Skip();
            }
            return virtualTI;
        }

        private void ParseTreeTypeMappings(XmlReader reader)
        {
            reader.ReadToDescendant("TreeTypeMapping");
            while (reader.Name == "TreeTypeMapping")
            {
                ParseTreeTypeMapping(reader.ReadSubtree());
                reader.Skip();
            }
            reader.Read();
        }

        /// <summary>
        /// The id and treeType attributes are read on TreeTypeMapping. The optional
        /// ItemTypeMappings child fills its item map, and the mapping is registered under its id.
        /// </summary>
        private void ParseTreeTypeMapping(XmlReader reader)
        {
            reader.Read();
            TreeTypeMapping ttm = new TreeTypeMapping(reader.GetAttribute("id"), reader.GetAttribute("treeType"));
            reader.Read();
            if (reader.Name == "ItemTypeMappings")
            {
                ttm.ItemTypeMappings = ParseItemTypeMappings(reader.ReadSubtree());
                reader.Skip();
            }
            xmlLayout.TreeTypeMappings.Add(ttm.Id, ttm);
        }

        private static Dictionary<string, ItemTypeMapping> ParseItemTypeMappings(XmlReader reader)
        {
            reader.ReadToDescendant("ItemTypeMapping");
            // Keyed by the itemType attribute. Dictionary.Add throws ArgumentException when one
            // mapping lists the same itemType twice.
            Dictionary<string, ItemTypeMapping> itms = new Dictionary<string, ItemTypeMapping>();
            while (reader.Name == "ItemTypeMapping")
            {
                ItemTypeMapping itm = ParseItemTypeMapping(reader.ReadSubtree());
                itms.Add(itm.ItemType, itm);
                reader.Skip();
                // If Skip leaves the reader on a closing ItemTypeMapping tag, this Read steps past
                // it. Without it, the loop condition would match that end tag by name and parse it
                // as another mapping.
                if (reader.Name == "ItemTypeMapping" && reader.IsStartElement() == false)
                {
                    reader.Read();
                }
            }
            return itms;
        }

        /// <summary>
        /// Only the attributes of the ItemTypeMapping element are used: which item type maps to
        /// which property grid type id.
        /// </summary>
        private static ItemTypeMapping ParseItemTypeMapping(XmlReader reader)
        {
            reader.Read();
            return new ItemTypeMapping(reader.GetAttribute("itemType"), reader.GetAttribute("propertyGridType"));
        }

        /// <summary>
        /// baseString is read from the first element of the subtree, whatever its name. Children
        /// are matched in the order Variables, Resource, UpdateDependencies. An absent Resource is
        /// left empty so that callers can fill in their default.
        /// </summary>
        private static ComplexDataModelString ParseComplexDataModelString(XmlReader reader)
        {
            reader.Read();
            ComplexDataModelString cdms = new ComplexDataModelString(reader.GetAttribute("baseString"));
            reader.Read();
            if (reader.Name == "Variables")
            {
                cdms.Variables = ParseVariables(reader.ReadSubtree());
                reader.Skip();
            }
            if (reader.Name == "Resource")
            {
                cdms.Resource = reader.ReadElementString().Trim();
            }
            if (reader.Name == "UpdateDependencies")
            {
                cdms.UpdateDependencies = ParseDataModelReferences(reader.ReadSubtree());
                reader.Skip();
            }
            return cdms;
        }

        /// <summary>
        /// Two Reads reach the first child of the Variables container. The three variable kinds are
        /// kept in document order, and any other element name ends the list.
        /// </summary>
        private static IList<VariableDefinitionBase> ParseVariables(XmlReader reader)
        {
            reader.Read();
            reader.Read();
            List<VariableDefinitionBase> variables = new List<VariableDefinitionBase>();
            while (reader.Name == "DataModelValue" || reader.Name == "DataModelWildcard" || reader.Name == "SimpleValue")
            {
                if (reader.Name == "DataModelValue")
                {
                    variables.Add(ParseDataModelValue(reader.ReadSubtree()));
                }
                else if (reader.Name == "DataModelWildcard")
                {
                    variables.Add(ParseDataModelWildcard(reader.ReadSubtree()));
                }
                else if (reader.Name == "SimpleValue")
                {
                    variables.Add(ParseSimpleValue(reader.ReadSubtree()));
                }
                reader.Skip();
            }
            return variables;
        }

        /// <summary>
        /// Only the attributes of each DataModelElement are read, and Skip steps to the next
        /// sibling. The loop ends at the first element of another name.
        /// </summary>
        private static IList<DataModelSource> ParseDataModelReferences(XmlReader reader)
        {
            reader.ReadToDescendant("DataModelElement");
            IList<DataModelSource> drs = new List<DataModelSource>();
            while (reader.Name == "DataModelElement")
            {
                DataModelSource dr = new DataModelSource(reader.GetAttribute("context"), reader.GetAttribute("path"));
                drs.Add(dr);
                reader.Skip();
            }
            return drs;
        }


        private static DataModelWildcard ParseDataModelWildcard(XmlReader reader)
        {
            reader.Read();
            // ElementType starts as All. A present elementType attribute must equal a
            // DataModelElementType member name, or Enum.Parse throws.
            DataModelWildcard variable = new DataModelWildcard(reader.GetAttribute("id"), reader.GetAttribute("context"), reader.GetAttribute("path"), DataModelElementType.All, reader.GetAttribute("wildcard"));
            if (reader.GetAttribute("elementType") != null)
            {
                variable.ElementType = (DataModelElementType)Enum.Parse(typeof(DataModelElementType), reader.GetAttribute("elementType"));
            }
            return variable;
        }

        private static DataModelValue ParseDataModelValue(XmlReader reader)
        {
            reader.Read();
            // The getter starts as Value. A present getter attribute must equal a DataModelGetter
            // member name, or Enum.Parse throws.
            DataModelValue variable = new DataModelValue(reader.GetAttribute("id"), reader.GetAttribute("context"), reader.GetAttribute("path"), DataModelGetter.Value);
            if (reader.GetAttribute("getter") != null)
            {
                variable.Getter = (DataModelGetter)Enum.Parse(typeof(DataModelGetter), reader.GetAttribute("getter"));
            }
            // Steps to the first child, where an optional CustomStringModifier defines an action
            // that modifies the value's string.
            reader.Read();
            if (reader.Name == "CustomStringModifier")
            {
                variable.StringModifier = ParseCustomAction(reader.ReadSubtree());
                reader.Skip();
            }
            return variable;
        }

        /// <summary>
        /// Holds a fixed string under the given id. No data model lookup is set up for it.
        /// </summary>
        private static SimpleValue ParseSimpleValue(XmlReader reader)
        {
            reader.Read();
            return new SimpleValue(reader.GetAttribute("id"), reader.GetAttribute("value"));
        }

        /// <summary>
        /// The element's name chooses the constructor. A CustomAction element gives an id only. Any
        /// other element name also reads a type attribute, which is null when absent.
        /// </summary>
        private static CustomActionSource ParseCustomAction(XmlReader reader)
        {
            CustomActionSource customAction = null;
            reader.Read();
            if (reader.Name == "CustomAction")
            {
                customAction = new CustomActionSource(reader.GetAttribute("id"));
            }
            else
            {
                customAction = new CustomActionSource(reader.GetAttribute("id"), reader.GetAttribute("type"));
            }
            return customAction;
        }

        /// <summary>
        /// Any validation event passed here, whatever its severity, becomes an
        /// InvalidLayoutException carrying the event's message.
        /// </summary>
        private static void ValidationFailedEventHandler(object sender, ValidationEventArgs e)
        {
            throw new InvalidLayoutException(e.Message);
        }

        /// <summary>
        /// lookup a embedded ressource for a given source
        /// </summary>
        /// <param name="source"> if starts with <see cref="EMBEDDED_RESOURCE_PREFIX"/> the parameter will be interpret as an assemblyname without a filename extension followed by ':' and the resource name; otherwise as a layout file name</param>
        /// <returns>the opened stream or null</returns>
        private static Stream OpenLayout(string source)
        {
            // open a resource embedded in an assembly signed with the same key as this assembly
            if (source.StartsWith(LayoutParser.EMBEDDED_RESOURCE_PREFIX))
            {
                string assemblyname = source.Substring(LayoutParser.EMBEDDED_RESOURCE_PREFIX.Length, source.Length - LayoutParser.EMBEDDED_RESOURCE_PREFIX.Length - (source.Length - source.LastIndexOf(":")));
                string filename = source.Substring(source.LastIndexOf(":") + 1);
                // Assembly.Load resolves by name and throws if the assembly cannot be found or
                // loaded.
                var assembly = Assembly.Load(assemblyname);
                if (IsTornetecSigned(assembly))
                {
                    // GetManifestResourceStream returns null for an unknown resource name. Parse
                    // then reports the layout as unable to load.
                    return assembly.GetManifestResourceStream(filename);
                }
                else
                {
                    // bail out, loading resources of assemblies signed with another key
                    // might introduce vulnerabilities. (see CWE-470 & CWE-114)
                    return null;
                }
            }
            else
            {
                //open the file from the lookup directories
                return OpenLayoutFile(source);
            }
        }
        /// <summary>
        /// Directories are tried in list order, the Plugins folder above the base directory first.
        /// The first existing match wins. For "Main" the tries are ..\Plugins\Main, then base\Main,
        /// then the same two with ".layout" appended. Null is returned when none exists.
        /// </summary>
        private static Stream OpenLayoutFile(string fileName)
        {
            foreach (var directory in lookupDirectories)
            {
                var testpath = Path.Combine(directory, fileName);
                if (File.Exists(testpath))
                {
                    return File.OpenRead(testpath);
                }
            }

            // openlayoutfile failed, try again by looking for a '.layout' file extension
            var filename = fileName + LayoutParser.LAYOUT_FILE_SUFFIX;
            foreach (var directory in lookupDirectories)
            {
                var testpath = Path.Combine(directory, filename);
                if (File.Exists(testpath))
                {
                    return File.OpenRead(testpath);
                }
            }
            return null;
        }
        /// <summary>
        /// True only when both tokens have the same length and every byte matches. Tokens of
        /// different lengths return false without comparing bytes.
        /// </summary>
        private static bool IsTornetecSigned(Assembly assembly)
        {
            var tokenBytes = assembly.GetName().GetPublicKeyToken();
            if (tokenBytes.Length == tornetecKeyToken.Length)
            {
                for (int i = 0; i < tokenBytes.Length; i++)
                {
                    if (tokenBytes[i] != tornetecKeyToken[i])
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
    }

}
