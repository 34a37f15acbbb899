/*
 * Keeps displayed property rows, categories and tree nodes in step with the working values they
 * show or depend on. The Register methods file each item in one of four maps keyed by working
 * value. They also attach change handlers to the value's consistent element and keep a reverse
 * map, so an event can be traced back to a working value. When an event arrives,
 * WorkingValueChanged or ConsistentValeChanged resolves the sender, recomputes the affected items
 * and hands them in batches to the adapter's property configurator. Deregistering removes items
 * from the maps and detaches the handlers once no map refers to the value anymore, while
 * DeregisterAll drops everything at once.
 */
using System;
using System.Collections.Generic;
using torneTec.HostCoreServer.DataModelActions;
using torneTec.HostCoreServer;
using torneTec.HostCoreServer.DataModelDisplay.Xml;
using torneTec.HostCoreServer.DataModelDisplay;
using torneTec.Common.PropertyConfiguration;
using torneTec.Common.PropertyConfiguration.Adapter;

namespace torneTec.HostCoreServer.DataModelDisplay
{
    /// <summary>
    /// This class is responsible for monitoring <see cref="IWorkingValue"/>s, 
    /// and updating <see cref="IPropertyItem"/>s and <see cref="ITreeNodeItem"/>s
    /// accordingly.
    /// </summary>
    class DataModelPropertyConnector
    {
        /// <summary>
        /// Owner of the display; it supplies translation, layout, image loading, locking rules and
        /// the property configurator that receives every batch of changes.
        /// </summary>
        private readonly DataModelDisplayAdapter adapter;

        /// <summary>
        /// Consistent elements that currently have WorkingValueChanged attached, each mapped to the
        /// first working value registered for it; events raised by a consistent element are
        /// resolved to a working value through this map.
        /// </summary>
        private Dictionary<IConsistentValue, IWorkingValue> consistentToWorking = new Dictionary<IConsistentValue, IWorkingValue>();
        /// <summary>
        /// Property rows that display the keyed working value itself; several rows may show the
        /// same value.
        /// </summary>
        private Dictionary<IWorkingValue, List<AdapterPropertyValue>> propertyValues = new Dictionary<IWorkingValue, List<AdapterPropertyValue>>();
        /// <summary>
        /// Tree nodes whose label, description or icon are resolved from the keyed value and must
        /// be recomputed when it changes.
        /// </summary>
        private Dictionary<IWorkingValue, List<AdapterTreeNodeItem>> treeNodeDependencies = new Dictionary<IWorkingValue, List<AdapterTreeNodeItem>>();
        /// <summary>
        /// Category nodes with the same kind of dependency as the tree nodes above.
        /// </summary>
        private Dictionary<IWorkingValue, List<AdapterPropertyNode>> categoryDependencies = new Dictionary<IWorkingValue, List<AdapterPropertyNode>>();
        /// <summary>
        /// Property rows that are refreshed when the keyed value changes, although they display a
        /// different working value.
        /// </summary>
        private Dictionary<IWorkingValue, List<AdapterPropertyValue>> propertyDependencies = new Dictionary<IWorkingValue, List<AdapterPropertyValue>>();

        /// <summary>
        /// Constructor for the <see cref="DataModelPropertyConnector"/>.
        /// </summary>
        /// <param name="adapter"></param>
        public DataModelPropertyConnector(DataModelDisplayAdapter adapter)
        {
            this.adapter = adapter;
        }

        #region registering

        /// <summary>
        /// Registers a <see cref="AdapterTreeNodeItem"/> as dependent on a list of <see cref="IWorkingValue"/>s.
        /// If any of the values change, their registered <see cref="AdapterTreeNodeItem"/>s texts are updated.
        /// </summary>
        /// <param name="treeNode">The <see cref="AdapterTreeNodeItem"/> which should be registered.</param>
        /// <param name="dependencies">The <see cref="IWorkingValue"/>s on which the <see cref="AdapterTreeNodeItem"/> depends.</param>
        internal void RegisterTreeNode(AdapterTreeNodeItem treeNode, ICollection<IWorkingValue> dependencies)
        {
            // With an empty collection nothing is stored or subscribed. The node is appended
            // without a duplicate check, so listing the same value twice files the node twice
            // under it.
            foreach (IWorkingValue dependency in dependencies)
            {
                List<AdapterTreeNodeItem> treeValues;
                if (!this.treeNodeDependencies.TryGetValue(dependency, out treeValues))
                {
                    treeValues = new List<AdapterTreeNodeItem>();
                    this.treeNodeDependencies[dependency] = treeValues;
                }

                treeValues.Add(treeNode);

                // Only attaches the change handler if the consistent element has none yet; tree
                // nodes and categories never request the monitoring handler.
                SubscribeToChangeEvents(dependency, false);
            }
        }

        /// <summary>
        /// Registers a <see cref="AdapterPropertyNode"/> as dependent on a list of <see cref="IWorkingValue"/>s.
        /// If any of the values change, their registered <see cref="AdapterPropertyNode"/>s texts are updated.
        /// </summary>
        /// <param name="category">The <see cref="AdapterPropertyNode"/> which should be registered.</param>
        /// <param name="dependencies">The <see cref="IWorkingValue"/>s on which the <see cref="AdapterPropertyNode"/> depends.</param>
        internal void RegisterCategory(AdapterPropertyNode category, ICollection<IWorkingValue> dependencies)
        {
            foreach (IWorkingValue dependency in dependencies)
            {
                List<AdapterPropertyNode> categoryNodes;
                if (!this.categoryDependencies.TryGetValue(dependency, out categoryNodes))
                {
                    categoryNodes = new List<AdapterPropertyNode>();
                    this.categoryDependencies[dependency] = categoryNodes;
                }

                categoryNodes.Add(category);

                SubscribeToChangeEvents(dependency, false);
            }
        }


        /// <summary>
        /// Registers a <see cref="AdapterPropertyValue"/> as dependent on a list of <see cref="IWorkingValue"/>s.
        /// If any of the values change, display value of the registered <see cref="AdapterPropertyValue"/> is updated, 
        /// which might also update the dependend properties and trees.
        /// </summary>
        /// <param name="propertyValue">The <see cref="AdapterPropertyValue"/> which should be registered.</param>
        /// <param name="dependencies">The <see cref="IWorkingValue"/>s on which the <see cref="AdapterPropertyValue"/> depends.</param>
        internal void RegisterProperty(AdapterPropertyValue propertyValue, ICollection<IWorkingValue> dependencies)
        {
            // The row is always filed under the value it shows, even when dependencies is empty,
            // so a change of that value refreshes it.
            IWorkingValue workingValue = propertyValue.WorkingValue;
            List<AdapterPropertyValue> values;
            if (!this.propertyValues.TryGetValue(workingValue, out values))
            {
                values = new List<AdapterPropertyValue>();
                this.propertyValues[workingValue] = values;
            }
            values.Add(propertyValue);

            // A monitored display value gets the monitoring handler even when the same value was
            // already subscribed through a dependency.
            SubscribeToChangeEvents(workingValue, 
                                    propertyValue.Definition != null &&
                                    propertyValue.Definition.DisplayValue != null &&
                                    propertyValue.Definition.DisplayValue.UpdateType == DisplayValueUpdateType.Monitoring);

            foreach (IWorkingValue dependency in dependencies)
            {
                List<AdapterPropertyValue> propertyValues;
                if (!this.propertyDependencies.TryGetValue(dependency, out propertyValues))
                {
                    propertyValues = new List<AdapterPropertyValue>();
                    this.propertyDependencies[dependency] = propertyValues;
                }

                propertyValues.Add(propertyValue);

                SubscribeToChangeEvents(dependency, false);
            }
        }

        #endregion

        #region deregistering

        /// <summary>
        /// Subscribes the change handler once per consistent value. The monitoring handler is
        /// added, once, whenever a monitored display value is registered.
        /// </summary>
        private void SubscribeToChangeEvents(IWorkingValue workingValue, bool monitoring)
        {
            // The cast throws InvalidCastException if the working value's element is not an
            // IConsistentValue.
            IConsistentValue consistentValue = (IConsistentValue)workingValue.ConsistentElement;

            if (!this.consistentToWorking.ContainsKey(consistentValue))
            {
                // The first working value seen for a consistent element becomes the one its events
                // resolve to; later working values sharing the element are not recorded here.
                this.consistentToWorking.Add(consistentValue, workingValue);

                consistentValue.ActionEvent += this.WorkingValueChanged;
            }

            // Only RegisterProperty passes true, and only for rows whose display value uses the
            // Monitoring update type.
            if (monitoring)
            {
                // Removing first keeps a value shown by several monitored rows at one handler.
                consistentValue.ActionEvent -= this.ConsistentValeChanged;
                consistentValue.ActionEvent += this.ConsistentValeChanged;
            }
        }

        /// <summary>
        /// Deregisters the <see cref="AdapterTreeNodeItem"/> completely, so no more updates will be done.
        /// </summary>
        /// <param name="treeNode">The <see cref="AdapterTreeNodeItem"/> which should be deregistered.</param>
        internal void DeregisterTreeNode(AdapterTreeNodeItem treeNode)
        {
            List<IWorkingValue> emptyValues = new List<IWorkingValue>();
            // Empty keys are only collected here, because removing entries from the dictionary
            // while enumerating its Keys would throw InvalidOperationException.
            foreach (IWorkingValue key in this.treeNodeDependencies.Keys)
            {
                List<AdapterTreeNodeItem> treeValues = this.treeNodeDependencies[key];
                if (treeValues.Contains(treeNode))
                {
                    // List.Remove drops a single occurrence, so a node filed twice under the same
                    // value keeps one entry there.
                    treeValues.Remove(treeNode);
                    if (treeValues.Count == 0)
                    {
                        emptyValues.Add(key);
                    }
                }
            }

            // The key must be gone before the unsubscribe check, as in the loops below.
            foreach (IWorkingValue emptyValue in emptyValues)
            {
                this.treeNodeDependencies.Remove(emptyValue);
                // Handlers are detached only if no other map still refers to the value.
                UnsubscribeFromEventIfNecessary(emptyValue);
            }
        }

        /// <summary>
        /// Deregisters the <see cref="AdapterPropertyNode"/> completely, so no more updates will be done.
        /// </summary>
        /// <param name="category">The <see cref="AdapterPropertyNode"/> which should be deregistered.</param>
        internal void DeregisterCategory(AdapterPropertyNode category)
        {
            List<IWorkingValue> emptyValues = new List<IWorkingValue>();
            // Same two-pass pattern as DeregisterTreeNode: strip the category from every list that
            // holds it, then remove the emptied keys outside the enumeration.
            foreach (IWorkingValue key in this.categoryDependencies.Keys)
            {
                List<AdapterPropertyNode> categoryValues = this.categoryDependencies[key];
                if (categoryValues.Contains(category))
                {
                    categoryValues.Remove(category);
                    if (categoryValues.Count == 0)
                    {
                        emptyValues.Add(key);
                    }
                }
            }

            foreach (IWorkingValue emptyValue in emptyValues)
            {
                this.categoryDependencies.Remove(emptyValue);
                UnsubscribeFromEventIfNecessary(emptyValue);
            }
        }

        /// <summary>
        /// Deregisters the <see cref="AdapterPropertyValue"/> completely, so no more updates will be done.
        /// </summary>
        /// <param name="propertyValue">The <see cref="AdapterPropertyValue"/> which should be deregistered.</param>
        internal void DeregisterProperty(AdapterPropertyValue propertyValue)
        {
            IWorkingValue workingValue = propertyValue.WorkingValue;
            // Uses the indexer, so the row must have been registered; otherwise
            // KeyNotFoundException is thrown before any map changes.
            List<AdapterPropertyValue> propertyValues = this.propertyValues[workingValue];
            propertyValues.Remove(propertyValue);

            if (propertyValues.Count == 0)
            {
                this.propertyValues.Remove(workingValue);
                // With no row left to show it, the value is no longer monitored, even while other
                // items still depend on it.
                ((IConsistentValue)workingValue.ConsistentElement).ActionEvent -= this.ConsistentValeChanged;
                // Important! Must be called after removing the value from our lists
                UnsubscribeFromEventIfNecessary(workingValue);
            }

            // This part mirrors DeregisterTreeNode for the values this row depends on; a value may
            // be unsubscribed by either part once all four maps are clear of it.
            List<IWorkingValue> emptyValues = new List<IWorkingValue>();
            foreach (IWorkingValue key in this.propertyDependencies.Keys)
            {
                List<AdapterPropertyValue> values = this.propertyDependencies[key];
                if (values.Contains(propertyValue))
                {
                    values.Remove(propertyValue);
                    if (values.Count == 0)
                    {
                        emptyValues.Add(key);
                    }
                }
            }

            foreach (IWorkingValue emptyValue in emptyValues)
            {
                this.propertyDependencies.Remove(emptyValue);
                UnsubscribeFromEventIfNecessary(emptyValue);
            }
        }

        /// <summary>
        /// Deregisters all registered nodes. No more updates will be done until new nodes are registered. 
        /// </summary>
        internal void DeregisterAll()
        {
            // Both handlers are removed from each tracked element before the maps are cleared,
            // since consistentToWorking is the only record of which elements were subscribed.
            foreach (IConsistentValue consistentValue in this.consistentToWorking.Keys)
            {
                consistentValue.ActionEvent -= this.WorkingValueChanged;
                consistentValue.ActionEvent -= this.ConsistentValeChanged;
            }

            this.consistentToWorking.Clear();
            this.propertyValues.Clear();
            this.treeNodeDependencies.Clear();
            this.categoryDependencies.Clear();
            this.propertyDependencies.Clear();
        }

        private void UnsubscribeFromEventIfNecessary(IWorkingValue workingValue)
        {
            // The consistent element is released only when none of the four maps mentions the
            // value; for example, a value that still drives one category keeps its handlers after
            // its last tree node is deregistered.
            if (!treeNodeDependencies.ContainsKey(workingValue) &&
                !categoryDependencies.ContainsKey(workingValue) &&
                !propertyDependencies.ContainsKey(workingValue) &&
                !propertyValues.ContainsKey(workingValue))
            {
                IConsistentValue consistentValue = (IConsistentValue)workingValue.ConsistentElement;
                
                consistentValue.ActionEvent -= this.WorkingValueChanged;
                consistentValue.ActionEvent -= this.ConsistentValeChanged;

                // Dropping the entry lets a later registration subscribe afresh through
                // SubscribeToChangeEvents.
                consistentToWorking.Remove(consistentValue);
            }
        }

        #endregion

        #region updating

        /// <summary>
        /// Dispatches on the event-args type: value and range changes refresh every item linked to
        /// the value, read-only writes only touch the rows that show the value, and any other args
        /// type is ignored.
        /// </summary>
        [ActionAttribute(ActionTarget.Value)]
        [ActionAttribute(ActionTarget.ConversionRule)]
        [ActionAttribute(ActionTarget.ReadOnly)]
        private void WorkingValueChanged(object sender, ActionEventArgs e)
        {
            IConsistentValue consistentValue;
            IWorkingValue workingValue;
            this.ResolveSender(sender, out consistentValue, out workingValue);

            // Changes of the validation value are ignored here.
            if (workingValue == this.adapter.ValidationValue)
            {
                return;
            }

            if (e is ValueChangedActionEventArgs)
            {
                UpdateDisplay(workingValue, false);
                this.adapter.RefreshDialogTitle();
            }
            else if (e is ReadOnlyWriteActionEventArgs)
            {
                ReadOnlyWriteActionEventArgs readOnlyArgs = (ReadOnlyWriteActionEventArgs)e;
                UpdateReadOnly(workingValue, readOnlyArgs.ReadOnly);
            }
            else if (e is RangeChangedActionEventArgs)
            {
                UpdateDisplay(workingValue, false);
            }

        }

        /// <summary>
        /// Handles monitored values; the args are cast to ValueSetActionEventArgs, so another args
        /// type raises InvalidCastException.
        /// </summary>
        [ActionAttribute(ActionTarget.MonitoringValue)]
        private void ConsistentValeChanged(object sender, ActionEventArgs e)
        {
            ValueSetActionEventArgs valueChangedArgs = (ValueSetActionEventArgs)e;
            IConsistentValue consistentValue;
            IWorkingValue workingValue;
            this.ResolveSender(sender, out consistentValue, out workingValue);

            // Rows are updated only when the new value differs from the old one by Equals, so
            // setting the same value again causes no redraw.
            if (!valueChangedArgs.NewValue.Equals(valueChangedArgs.OldValue))
            {
                UpdateMonitoringValue(workingValue, valueChangedArgs.NewValue);
            }
        }

        /// <summary>
        /// Accepts either a consistent element, resolved through consistentToWorking, or a working
        /// value, whose element is read directly; when the sender is neither, it returns false with
        /// both outputs null.
        /// </summary>
        private bool ResolveSender(object sender, out IConsistentValue consistentValue, out IWorkingValue workingValue)
        {
            consistentValue = sender as IConsistentValue;
            if (consistentValue != null)
            {
                // The indexer throws KeyNotFoundException for an element that is not in the map.
                workingValue = this.consistentToWorking[consistentValue];
                return true;
            }
            else
            {
                workingValue = sender as IWorkingValue;
                if (workingValue != null)
                {
                    consistentValue = workingValue.ConsistentElement as IConsistentValue;
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Only rows that show the value itself are touched; dependent rows, categories and tree
        /// nodes are left alone.
        /// </summary>
        private void UpdateReadOnly(IWorkingValue workingValue, bool readOnly)
        {
            List<AdapterPropertyValue> properties;
            if (propertyValues.TryGetValue(workingValue, out properties))
            {
                List<PropertyItemChangedEventArgs> propertyArgs = new List<PropertyItemChangedEventArgs>(properties.Count);

                foreach (AdapterPropertyValue property in properties)
                {
                    // A row starts as read-only when either the value says so or the adapter locks
                    // its definition.
                    property.ReadOnly = readOnly || this.adapter.LockProperty(property.Definition);
                    if (property.Definition != null &&
                        property.Definition.DisplayValue != null &&
                        property.Definition.DisplayValue.Control != null &&
                        property.Definition.DisplayValue.Control.ControlType == ControlType.CustomActionButton)
                    {
                        CustomActionButtonControl control = (CustomActionButtonControl)property.Definition.DisplayValue.Control;
                        // Custom action buttons can override this: with EnableOnReadOnly set, a
                        // row computed as read-only becomes writable; for example, readOnly false
                        // but a locked definition gives true, then false for such a button.
                        // Without the flag the computed state stays.
                        property.ReadOnly = property.ReadOnly ? !control.EnableOnReadOnly : false;
                    }
                    propertyArgs.Add(new PropertyItemChangedEventArgs(property, PropertyItemChangeStates.ReadOnly));
                }

                // All rows for the value go to the configurator in one call.
                this.adapter.PropertyConfigurator.UpdatePropertyItems(propertyArgs.ToArray());
            }
        }

        /// <summary>
        /// Refreshes in a fixed order: tree nodes, categories, rows that depend on the value, then
        /// rows that show it. Each group goes to the configurator as one batch, and a group with no
        /// entry for the value is skipped.
        /// </summary>
        internal void UpdateDisplay(IWorkingValue workingValue, bool userRequestedChange)
        {
            List<AdapterTreeNodeItem> treeNodeItems;
            if (treeNodeDependencies.TryGetValue(workingValue, out treeNodeItems))
            {
                List<TreeNodeItemChangedEventArgs> updatedTreeNodes = new List<TreeNodeItemChangedEventArgs>(treeNodeItems.Count);
                foreach (AdapterTreeNodeItem node in treeNodeItems)
                {
                    updatedTreeNodes.Add(UpdateTreeNodeItem(node));
                }

                this.adapter.PropertyConfigurator.UpdateTreeNodeItems(updatedTreeNodes.ToArray());
            }

            List<AdapterPropertyNode> categories;
            if (categoryDependencies.TryGetValue(workingValue, out categories))
            {
                List<PropertyItemChangedEventArgs> updatedCategories = new List<PropertyItemChangedEventArgs>(categories.Count);
                foreach (AdapterPropertyNode category in categories)
                {
                    updatedCategories.Add(UpdateCategory(category));
                }

                this.adapter.PropertyConfigurator.UpdatePropertyItems(updatedCategories.ToArray());
            }

            List<AdapterPropertyValue> dependentPropertyValues;
            if (propertyDependencies.TryGetValue(workingValue, out dependentPropertyValues))
            {
                List<PropertyItemChangedEventArgs> updatedPropertyValues = new List<PropertyItemChangedEventArgs>(dependentPropertyValues.Count);
                foreach (AdapterPropertyValue propertyValue in dependentPropertyValues)
                {
                    // Dependent rows get false, so they can become DependendModified but never
                    // UserModified; only the rows showing the value take userRequestedChange.
                    updatedPropertyValues.Add(UpdatePropertyValue(propertyValue, workingValue.Value, false));
                }

                this.adapter.PropertyConfigurator.UpdatePropertyItems(updatedPropertyValues.ToArray());
            }

            List<AdapterPropertyValue> properties;
            if (propertyValues.TryGetValue(workingValue, out properties))
            {
                List<PropertyItemChangedEventArgs> updatedProperties = new List<PropertyItemChangedEventArgs>(properties.Count);
                foreach (AdapterPropertyValue property in properties)
                {
                    updatedProperties.Add(UpdatePropertyValue(property, workingValue.Value, userRequestedChange));
                }

                this.adapter.PropertyConfigurator.UpdatePropertyItems(updatedProperties.ToArray());
            }

            // The dialog title is refreshed on every call, even when no map holds the value.
            this.adapter.RefreshDialogTitle();
        }

        private TreeNodeItemChangedEventArgs UpdateTreeNodeItem(AdapterTreeNodeItem treeNodeItem)
        {
            // The snapshot is re-evaluated first, so the Resolve calls below work on current
            // variables.
            treeNodeItem.VariableSnapshot.ReEvaluateSnapshot();

            // Name
            string newTreeNodeLabelKey = treeNodeItem.VariableSnapshot.Resolve(treeNodeItem.XmlDefinition.Label);
            // Translation runs only when the resolved key differs from the node's Name, which
            // avoids a lookup for unchanged labels.
            if (newTreeNodeLabelKey != treeNodeItem.Name)
            {
                treeNodeItem.LabelKey = newTreeNodeLabelKey;
                treeNodeItem.DisplayName = (string)this.adapter.TranslationContext.Translate(treeNodeItem, Translation.TranslatableProperty.Name, this.adapter.Layout.TranslationDomain);
            }

            // Description
            if (treeNodeItem.XmlDefinition.Description != null)
            {
                // Description and icon are resolved only when the XML definition has them;
                // otherwise the node keeps its current ones.
                string newTreeDescriptionKey = treeNodeItem.VariableSnapshot.Resolve(treeNodeItem.XmlDefinition.Description);
                if (newTreeDescriptionKey != treeNodeItem.DescriptionKey)
                {
                    treeNodeItem.DescriptionKey = newTreeDescriptionKey;
                    treeNodeItem.Description = (string)this.adapter.TranslationContext.Translate(treeNodeItem, Translation.TranslatableProperty.Description, this.adapter.Layout.TranslationDomain);
                }
            }
            // Image
            if (treeNodeItem.XmlDefinition.Icon != null)
            {
                string imageName = treeNodeItem.VariableSnapshot.Resolve(treeNodeItem.XmlDefinition.Icon);
                if (imageName != treeNodeItem.IconKey)
                {
                    treeNodeItem.IconKey = imageName;
                    // An image is loaded and its index taken only when the resolved icon key
                    // changes.
                    treeNodeItem.ImageIndex = this.adapter.LoadImageAndGetIndex(treeNodeItem);
                }
            }

            // The returned flags report image and description changes whether or not anything
            // changed above; the caller collects these args into one batch.
            return new TreeNodeItemChangedEventArgs(treeNodeItem,
                TreeNodeItemChangeState.ChangedImageIndex |
                TreeNodeItemChangeState.ChangedImageKey |
                TreeNodeItemChangeState.ChangedLongDescription |
                TreeNodeItemChangeState.ChangedShortDescription);
        }

        private PropertyItemChangedEventArgs UpdateCategory(AdapterPropertyNode propertyNode)
        {
            propertyNode.VariableSnapshot.ReEvaluateSnapshot();
            // The args always carry ChangedName, so the configurator re-reads the name even when
            // the label key is unchanged.
            PropertyItemChangeStates changeState = PropertyItemChangeStates.ChangedName;

            string newCategoryLabelKey = propertyNode.VariableSnapshot.Resolve(propertyNode.XmlDefinition.Label);
            if (newCategoryLabelKey != propertyNode.Name)
            {
                // Here the resolved label key is stored in Name itself, which the next comparison
                // reads.
                propertyNode.Name = newCategoryLabelKey;
                propertyNode.DisplayName = (string)this.adapter.TranslationContext.Translate(propertyNode, Translation.TranslatableProperty.Name, this.adapter.Layout.TranslationDomain);
                changeState |= PropertyItemChangeStates.ChangedName;
            }

            // Description
            if (propertyNode.XmlDefinition.Description != null)
            {
                string newCategoryDescriptionKey = propertyNode.VariableSnapshot.Resolve(propertyNode.XmlDefinition.Description);
                if (newCategoryDescriptionKey != propertyNode.DescriptionKey)
                {
                    propertyNode.DescriptionKey = newCategoryDescriptionKey;
                    propertyNode.Description = (string)this.adapter.TranslationContext.Translate(propertyNode, Translation.TranslatableProperty.Description, this.adapter.Layout.TranslationDomain);
                }
            }
            // Image
            if (propertyNode.XmlDefinition.Icon != null)
            {
                string imageName = propertyNode.VariableSnapshot.Resolve(propertyNode.XmlDefinition.Icon);
                if (imageName != propertyNode.IconKey)
                {
                    propertyNode.IconKey = imageName;
                    propertyNode.ImageIndex = this.adapter.LoadImageAndGetIndex(propertyNode);
                }
            }
            
            return new PropertyItemChangedEventArgs(propertyNode, changeState);
        }

        /// <summary>
        /// The shown value is recomputed by the adapter from the row's own working value and
        /// definition, so the value argument does not affect it. The result is always flagged
        /// ChangedValue, plus ChangedName when the translated name differs.
        /// </summary>
        private PropertyItemChangedEventArgs UpdatePropertyValue(AdapterPropertyValue propertyValue, object value, bool userRequestedChange)
        {
            PropertyItemChangeStates changeState = PropertyItemChangeStates.ChangedValue;

            IWorkingValue workingValue = propertyValue.WorkingValue;
            object propertyValueNew = this.adapter.GetDisplayValue(workingValue, propertyValue.Definition);

            if (!propertyValue.Value.Equals(propertyValueNew))
            {
                propertyValue.Value = propertyValueNew;
            }

            // Name and description are translated from the working value, not from the row, and
            // compared by string equality; a changed description is applied but not flagged.
            string translated = (string)this.adapter.TranslationContext.Translate(workingValue, Translation.TranslatableProperty.Name);
            if (translated != propertyValue.DisplayName)
            {
                changeState |= PropertyItemChangeStates.ChangedName;
                propertyValue.DisplayName = translated;
            }

            translated = (string)this.adapter.TranslationContext.Translate(workingValue, Translation.TranslatableProperty.Description);
            if (translated != propertyValue.Description)
            {
                propertyValue.Description = translated;
            }

            InfoBar infoBar;
            // Info bar entries are rebuilt from scratch only when the definition names an info bar
            // that the layout defines; otherwise the existing items stay.
            if (propertyValue.Definition != null &&
                propertyValue.Definition.InfoBarId != null &&
                this.adapter.Layout.InfoBars.TryGetValue(propertyValue.Definition.InfoBarId, out infoBar))
            {
                propertyValue.VariableSnapshot.ReEvaluateSnapshot();

                propertyValue.InfoBarItems.Clear();
                foreach (InfoBarEntry entry in infoBar.InfoBarEntries)
                {
                    string label = propertyValue.VariableSnapshot.Resolve(entry.Label);
                    string entryValue = propertyValue.VariableSnapshot.Resolve(entry.Value);
                    propertyValue.InfoBarItems.Add(new InfoBarItem(label, entryValue));
                }
            }


            // A user edit takes precedence; otherwise only definitions with the Dependend update
            // type are marked DependendModified, and any other row keeps its current Modified
            // state.
            if (userRequestedChange)
            {
                propertyValue.Modified = ModificationType.UserModified;
            }
            else if (propertyValue.Definition != null &&
                propertyValue.Definition.DisplayValue != null &&
                propertyValue.Definition.DisplayValue.UpdateType == DisplayValueUpdateType.Dependend)
            {
                propertyValue.Modified = ModificationType.DependendModified;
            }

            return new PropertyItemChangedEventArgs(propertyValue, changeState);
        }

        /// <summary>
        /// Each row showing the value gets the translated value of the consistent element, or the
        /// raw new value when translation reports failure. Rows are looked up with the indexer, so
        /// the resolved working value must still have rows filed under it.
        /// </summary>
        private void UpdateMonitoringValue(IWorkingValue workingValue, object value)
        {
            List<PropertyItemChangedEventArgs> args = new List<PropertyItemChangedEventArgs>();
            foreach (AdapterPropertyValue property in this.propertyValues[workingValue])
            {
                object translatedValue;
                IConsistentElement monitoringValue = workingValue.ConsistentElement;
                if (!this.adapter.TranslationContext.Translate(monitoringValue, Translation.TranslatableProperty.Value, out translatedValue))
                {
                    translatedValue = value;
                }

                property.Value = translatedValue;
                args.Add(new PropertyItemChangedEventArgs(property, PropertyItemChangeStates.ChangedValue));
            }

            this.adapter.PropertyConfigurator.UpdatePropertyItems(args.ToArray());
        }

        #endregion


        /// <summary>
        /// Returns the stored list itself rather than a copy, so changing it changes the
        /// registrations; an unknown value yields a new empty list.
        /// </summary>
        internal IList<AdapterPropertyValue> GetProperties(IWorkingValue workingValue)
        {
            List<AdapterPropertyValue> properties;
            if (propertyValues.TryGetValue(workingValue, out properties))
            {
                return properties;
            }

            return new List<AdapterPropertyValue>(0);
        }

        /// <summary>
        /// Linear search over the values that have rows, comparing GetPath(null) with the given
        /// path; the first match wins, and no match gives an empty list.
        /// </summary>
        internal IList<AdapterPropertyValue> GetProperties(string workingValuePath)
        {
            foreach (IWorkingValue workingValue in this.propertyValues.Keys)
            {
                if (workingValue.GetPath(null) == workingValuePath)
                {
                    return GetProperties(workingValue);
                }
            }

            return new List<AdapterPropertyValue>(0);
        }

        internal void PrintMappingStats()
        {
            int i = 0;
            int j = 0;
            foreach (IList<AdapterPropertyValue> registeredItems in this.propertyValues.Values)
            {
                j += registeredItems.Count;
            }

            i = 0;
            j = 0;
            foreach (IList<AdapterTreeNodeItem> registeredItems in this.treeNodeDependencies.Values)
            {
                j += registeredItems.Count;
            }

            i += j;

            j = 0;
            foreach (IList<AdapterPropertyNode> registeredItems in this.categoryDependencies.Values)
            {
                j += registeredItems.Count;
            }

            i += j;

            j = 0;
            foreach (IList<AdapterPropertyValue> registeredItems in this.propertyDependencies.Values)
            {
                j += registeredItems.Count;
            }

            i += j;
        }

        internal void PrintCategories()
        {
            foreach (IWorkingValue workingValue in categoryDependencies.Keys)
            {
                foreach (AdapterPropertyNode categoryNode in categoryDependencies[workingValue])
                {
                }
            }
        }
    }
}
