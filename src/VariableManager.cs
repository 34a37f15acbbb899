/*
 * Keeps scoped layout variables and turns them into strings. Each PushContext opens a level whose
 * variables are evaluated in declaration order, and Pop closes it. Text substitution of {id}
 * markers looks variables up from the innermost level outward, so a variable can use those
 * declared before it and any outer level. Wildcard variables expand to matching data-model names,
 * and Iterate steps the current level through every combination of them like an odometer,
 * re-evaluating the variables declared after a changed wildcard. Working values read along the way
 * are collected per level as dependencies, and a snapshot copies the current values so they can be
 * re-read later.
 */
using System;
using System.Collections.Generic;
using torneTec.HostCoreServer.DataModelDisplay.Xml;
using torneTec.HostCoreServer;
using System.Reflection;
using torneTec.HostCoreServer.Translation;
using torneTec.HostCoreServer.RealTimeApplication;

namespace torneTec.HostCoreServer.DataModelDisplay
{
  /// <summary>
  /// Every per-level dictionary is keyed by the stack depth after the push, which is 1 for the
  /// outermost level. PushContext and Pop must therefore stay paired, and all level work applies to
  /// the current top.
  /// </summary>
  internal class VariableManager
  {
    private readonly DataModelDisplayAdapter adapter;
    /// <summary>
    /// The innermost scope is on top. Each dictionary maps a variable id to its instance and is
    /// filled while the level is being created, so a variable is visible to the ones declared after
    /// it.
    /// </summary>
    private Stack<IDictionary<string, VariableInstance>> variableStack = new Stack<IDictionary<string, VariableInstance>>();
    /// <summary>
    /// Holds the same instances in declaration order. This order decides which variables are
    /// re-evaluated after a change.
    /// </summary>
    private Dictionary<int, List<VariableInstance>> stackLevelOrder = new Dictionary<int, List<VariableInstance>>();
    /// <summary>
    /// Holds the wildcard instances of a level, built on the first Iterate call for that level. A
    /// missing entry is what marks that first call.
    /// </summary>
    private Dictionary<int, List<EnumerableVariableInstance>> iteration = new Dictionary<int, List<EnumerableVariableInstance>>();
    /// <summary>
    /// Working values read by the data-model variables of each level. A level keeps the same list
    /// object until Pop, so the read-only view returned by PushContext also sees later additions
    /// and clears.
    /// </summary>
    private Dictionary<int, List<IWorkingValue>> dependencies = new Dictionary<int, List<IWorkingValue>>();


    internal VariableManager(DataModelDisplayAdapter adapter)
    {
      this.adapter = adapter;
    }

    /// <summary>
    /// Stack enumeration runs from top to bottom, so an id defined on several levels resolves to
    /// the innermost one. An id found on no level throws UndefinedLayoutVariableException.
    /// </summary>
    internal VariableInstance this[string variableId]
    {
      get
      {
        VariableInstance varInstance = null;
        foreach (IDictionary<string, VariableInstance> instances in this.variableStack)
        {
          if (instances.TryGetValue(variableId, out varInstance))
          {
            return varInstance;
          }
        }
        throw new UndefinedLayoutVariableException(variableId);
      }
    }

    /// <summary>
    /// The level's lists are registered before any instance is created, because CreateInstance
    /// records dependencies under the new depth. A duplicate id in variables makes Dictionary.Add
    /// throw after the scope has already been pushed.
    /// </summary>
    internal ICollection<IWorkingValue> PushContext(IList<VariableDefinitionBase> variables)
    {
      IDictionary<string, VariableInstance> variableInstances = new Dictionary<string, VariableInstance>();
      this.variableStack.Push(variableInstances);
      this.stackLevelOrder[this.variableStack.Count] = new List<VariableInstance>(variables.Count);
      this.dependencies[this.variableStack.Count] = new List<IWorkingValue>();
      foreach (VariableDefinitionBase variable in variables)
      {
        VariableInstance instance = this.CreateInstance(variable);
        variableInstances.Add(variable.Id, instance);
        this.stackLevelOrder[this.variableStack.Count].Add(instance);
      }
      // The view is live: it reflects entries that Iterate later adds or clears for this level.
      return this.dependencies[this.variableStack.Count].AsReadOnly();
    }

    /// <summary>
    /// Removes the level's entries while Count still equals their key, then drops the scope.
    /// Discarding the iteration entry means a later push at the same depth starts iterating afresh.
    /// </summary>
    internal void Pop()
    {
      this.iteration.Remove(this.variableStack.Count);
      this.stackLevelOrder.Remove(this.variableStack.Count);
      this.dependencies.Remove(this.variableStack.Count);
      this.variableStack.Pop();
    }

    /// <summary>
    /// Builds the union over all open levels, outermost first. Using the working values as
    /// dictionary keys drops any value that several levels recorded.
    /// </summary>
    internal ICollection<IWorkingValue> GetDependencies()
    {
      IDictionary<IWorkingValue, bool> checkExist = new Dictionary<IWorkingValue, bool>();
      int stackLevel = this.variableStack.Count;
      for (int i = 1; i <= stackLevel; ++i)
      {
        foreach (IWorkingValue dependency in this.dependencies[i])
        {
          checkExist[dependency] = true;
        }
      }
      return checkExist.Keys;
    }

    /// <summary>
    /// Each round takes the first {...} marker and replaces every occurrence of it, so
    /// "{a}-{a}/{b}" needs two rounds. The loop stops once no opening brace is left, and a marker
    /// naming no variable throws from the indexer. Text brought in by a value is scanned again in
    /// later rounds.
    /// </summary>
    internal string SubstituteVariables(string variableString)
    {
      VariableInstance varInstance;
      do
      {
        if (this.TryGetNextVariableInstance(variableString, out varInstance))
        {
          string value = varInstance.Value;
          variableString = variableString.Replace("{" + varInstance.Variable.Id + "}", value);
        }
      } while (varInstance != null);
      return variableString;
    }

    /// <summary>
    /// Uses a temporary level, so str.Variables may refer to each other and to outer levels. The
    /// dependencies gathered for that level are dropped by Pop.
    /// </summary>
    internal string Resolve(ComplexDataModelString str)
    {
      PushContext(str.Variables);
      string resolvedString = SubstituteVariables(str.BaseString);
      Pop();
      return resolvedString;
    }

    /// <summary>
    /// Returns true when the current level holds a new combination of wildcard values, and false
    /// once they are used up. A level without wildcards yields exactly one true. Example with
    /// wildcards A (a1, a2) then B (b1, b2), if CanIterate reports true while a next name remains:
    /// successive calls give a1/b1, a1/b2, a2/b1, a2/b2, then false.
    /// </summary>
    internal bool Iterate()
    {
      int stackLevel = this.variableStack.Count;
      bool firstIteration = false;
      List<EnumerableVariableInstance> enumerableInstances;
      if (!this.iteration.TryGetValue(stackLevel, out enumerableInstances))
      {
        firstIteration = true;
        enumerableInstances = GetEnumerableVariableInstances(this.stackLevelOrder[stackLevel]);
        this.iteration[stackLevel] = enumerableInstances;
        if (enumerableInstances.Count == 0)
        {
          // no variables that can be iterated on this context-level
          return true;
        }
      }

      // An empty list reaches this check only on a later call for a level without wildcards.
      int count = enumerableInstances.Count;
      if (count == 0)
      {
        return false;
      }

      // The carry search starts at the last declared wildcard, which is the fastest-changing
      // position.
      int i = enumerableInstances.Count - 1;

      // special treatment for the first iteration
      if (firstIteration)
      {
        bool initSuccess = true;
        for (int j = 0; j < count; ++j)
        {
          // An empty wildcard cannot produce a first combination; the carry search starts from the
          // wildcard before it, so earlier positions can still advance (none: no combination).
          if (enumerableInstances[j].Representation.Count == 0)
          {
            // empty wildcard results
            i = j - 1;
            initSuccess = false;
            break;
          }
          // Advances each wildcard onto its first name and re-evaluates what follows it. That
          // re-evaluation also rebuilds the later wildcards, which this loop then advances in
          // turn.
          enumerableInstances[j].Iterate();
          this.VariableUpdated(enumerableInstances[j]);
        }
        if (initSuccess)
        {
          return true;
        }
      }

      // Moves left only when position k cannot advance. After an advance, VariableUpdated has
      // reset the later wildcards, and each is advanced once onto its first name. If one of them
      // cannot advance, for example because its re-resolved list is empty, k is tried again, so
      // that combination is skipped.
      int k = i;
      while (k >= 0)
      {
        if (enumerableInstances[k].CanIterate())
        {
          bool tryLowerIteration = true;
          enumerableInstances[k].Iterate();
          // Dependencies are rebuilt for the new combination, so values from the previous one are
          // not kept: the variables declared before position k add theirs again, and
          // VariableUpdated re-evaluates the ones after it.
          this.dependencies[stackLevel].Clear();
          List<VariableInstance> instances = this.stackLevelOrder[stackLevel];
          // Only earlier variables are re-evaluated here, without resetting wildcards, so earlier
          // wildcard positions keep their names. The position comes from the declaration-order
          // list, not from the wildcard list.
          for (int m = 0; m < instances.IndexOf(enumerableInstances[k]); ++m)
          {
            IWorkingValue wValue = ReEvaluate(instances[m], false);
            if (wValue != null && !this.dependencies[stackLevel].Contains(wValue))
            {
              this.dependencies[stackLevel].Add(wValue);
            }
          }
          this.VariableUpdated(enumerableInstances[k]);
          for (int l = k + 1; l < count; ++l)
          {
            if (enumerableInstances[l].CanIterate())
            {
              enumerableInstances[l].Iterate();
            }
            else
            {
              tryLowerIteration = false;
              break;
            }
          }
          if (tryLowerIteration)
          {
            return true;
          }
        }
        else
        {
          --k;
        }
      }
      return false;
    }

    /// <summary>
    /// Must run after the level is pushed, since data-model dependencies are recorded under the
    /// current depth. Lookups made while resolving see only variables already added. Definitions of
    /// any other kind yield null.
    /// </summary>
    private VariableInstance CreateInstance(VariableDefinitionBase variable)
    {
      DataModelValue dataModelValueVarDef = variable as DataModelValue;
      if (dataModelValueVarDef != null)
      {
        IWorkingValue wValue;
        VariableInstance varInstance = new VariableInstance(variable, GetValue(dataModelValueVarDef, out wValue));
        if (wValue != null)
        {
          this.dependencies[this.variableStack.Count].Add(wValue);
        }
        return varInstance;
      }
      SimpleValue simpleValueVarDef = variable as SimpleValue;
      if (simpleValueVarDef != null)
      {
        return new VariableInstance(variable, GetValue(simpleValueVarDef));
      }
      DataModelWildcard dataModelWildcardVarDef = variable as DataModelWildcard;
      if (dataModelWildcardVarDef != null)
      {
        // The name list is fixed at creation; ReEvaluate replaces it when an earlier variable
        // changes.
        EnumerableVariableInstance enumInstance = new EnumerableVariableInstance(variable) { Representation = ResolveDataModelWildcard(dataModelWildcardVarDef) };
        enumInstance.SetInitialValue();
        return enumInstance;
      }
      return null;
    }

    /// <summary>
    /// The element is looked up through the adapter, passing this manager along with the source.
    /// workingValue is set only when the element is an IWorkingValue, so ChildrenCount and
    /// non-value elements add no dependency. A missing element, or a getter with no case, gives
    /// null.
    /// </summary>
    private string GetValue(DataModelValue dataModelValueVarDef, out IWorkingValue workingValue)
    {
      workingValue = null;
      IWorkingNode node;
      IWorkingElement wElem =
          adapter.GetWorkingElement(dataModelValueVarDef.DataModelSource, this);
      string value = null;
      switch (dataModelValueVarDef.Getter)
      {
        case DataModelGetter.Name:
          if (wElem != null)
          {
            value = wElem.Name;
            workingValue = wElem as IWorkingValue;
          }
          break;
        case DataModelGetter.DisplayName:
          if (wElem != null)
          {
            value = (string)this.adapter.TranslationContext.Translate(wElem, TranslatableProperty.DisplayName);
            workingValue = wElem as IWorkingValue;
          }
          break;
        case DataModelGetter.Value:
          workingValue = this.adapter.GetWorkingElement(dataModelValueVarDef.DataModelSource, this) as IWorkingValue;
          if (workingValue != null)
          {
            value = workingValue.Value.ToString();
          }
          break;
        case DataModelGetter.DisplayValue:
          workingValue = this.adapter.GetWorkingElement(dataModelValueVarDef.DataModelSource, this) as IWorkingValue;
          if (workingValue != null)
          {
            value = (string)this.adapter.TranslationContext.Translate(workingValue, TranslatableProperty.DisplayValue);
          }
          break;
        case DataModelGetter.MinRangeValue:
          workingValue = this.adapter.GetWorkingElement(dataModelValueVarDef.DataModelSource, this) as IWorkingValue;
          if (workingValue != null)
          {
            // MinRangeValue and MaxRangeValue give null when the range is not an IMinMaxRange.
            IMinMaxRange minMaxRange = workingValue.Range as IMinMaxRange;
            if (minMaxRange != null)
            {
              value = minMaxRange.MinValue.ToString();
            }
          }
          break;
        case DataModelGetter.MaxRangeValue:
          workingValue = this.adapter.GetWorkingElement(dataModelValueVarDef.DataModelSource, this) as IWorkingValue;
          if (workingValue != null)
          {
            IMinMaxRange minMaxRange = workingValue.Range as IMinMaxRange;
            if (minMaxRange != null)
            {
              value = minMaxRange.MaxValue.ToString();
            }
          }
          break;
        case DataModelGetter.Unit:
          workingValue = this.adapter.GetWorkingElement(dataModelValueVarDef.DataModelSource, this) as IWorkingValue;
          if (workingValue != null)
          {
            value = workingValue.Unit;
          }
          break;
        case DataModelGetter.ChildrenCount:
          node = this.adapter.GetWorkingElement(dataModelValueVarDef.DataModelSource, this) as IWorkingNode;
          if (node != null)
          {
            value = node.Count.ToString();
          }
          break;
      }
      // A modifier runs only on a non-null value. It is invoked with no target, so only a static
      // method can succeed. Any exception from the call or the cast is swallowed, and the
      // unmodified value is kept.
      if (value != null)
      {
        if (dataModelValueVarDef.StringModifier != null)
        {
          MethodInfo modifier = GetCustomStringModifier(dataModelValueVarDef.StringModifier);
          if (modifier != null)
          {
            try
            {
              value = (string)modifier.Invoke(null, new object[] { value });
            }
            catch (Exception)
            {
            }
          }
        }
      }
      return value;
    }

    /// <summary>
    /// A simple value is its text with {id} markers replaced, so it can combine earlier variables.
    /// </summary>
    private string GetValue(SimpleValue simpleValue)
    {
      return SubstituteVariables(simpleValue.Value);
    }

    /// <summary>
    /// Example: path "Root\Axis{n}\Motor*" with token "*" and n = 2 becomes "Root\Axis2\Motor*".
    /// That gives parent "Root\Axis2\", prefix "Motor" and suffix "", so a child named "Motor" also
    /// matches. Names keep the order of node.Names.
    /// </summary>
    private List<string> ResolveDataModelWildcard(DataModelWildcard dataModelWildcard)
    {
      List<string> resolvedNames = new List<string>();
      string wildcard = dataModelWildcard.WildcardToken;
      string dataModelPath = dataModelWildcard.DataModelSource.Path;
      dataModelPath = SubstituteVariables(dataModelPath);
      // With no backslash, LastIndexOf gives -1, so the parent path is empty and the whole string
      // is the name. The token must occur in the last segment; otherwise Substring receives -1 and
      // throws.
      int pathPosLastBackslash = dataModelPath.LastIndexOf(@"\");
      string path = dataModelPath.Substring(0, pathPosLastBackslash + 1);
      string nameWithWildcard = dataModelPath.Substring(pathPosLastBackslash + 1);
      string namePrefix = nameWithWildcard.Substring(0, nameWithWildcard.IndexOf(wildcard));
      string nameSuffix = nameWithWildcard.Substring(nameWithWildcard.IndexOf(wildcard) + wildcard.Length);
      // A parent that is missing or is not a node gives an empty list, which Iterate treats as an
      // empty wildcard.
      IWorkingNode node = this.adapter.GetWorkingElement(new DataModelSource(dataModelWildcard.DataModelSource.Context, path), this) as IWorkingNode;
      if (node == null)
      {
        return resolvedNames;
      }
      foreach (string name in node.Names)
      {
        if (name.StartsWith(namePrefix) && name.EndsWith(nameSuffix))
        {
          // Only enabled elements of the requested kind are kept; an element type with no case
          // adds nothing.
          switch (dataModelWildcard.ElementType)
          {
            case DataModelElementType.All:
              IWorkingElement wElem;
              if (node.TryGetElement(name, out wElem) && wElem.Enabled)
              {
                resolvedNames.Add(name);
              }
              break;
            case DataModelElementType.NodesOnly:
              IWorkingNode wNode;
              if (node.TryGetNode(name, out wNode) && wNode.Enabled)
              {
                resolvedNames.Add(name);
              }
              break;
            case DataModelElementType.ValuesOnly:
              IWorkingValue wValue;
              if (node.TryGetValue(name, out wValue) && wValue.Enabled)
              {
                resolvedNames.Add(name);
              }
              break;
            default:
              break;
          }
        }
      }
      return resolvedNames;
    }

    /// <summary>
    /// Takes the text between the first "{" and the first "}", so "x{a}y{b}" gives "a". A "}" that
    /// is missing or comes before the first "{" gives a negative length, and Substring throws.
    /// </summary>
    private bool TryGetNextVariableInstance(string str, out VariableInstance varInstance)
    {
      if (str.Contains("{"))
      {
        string varId = str.Substring(str.IndexOf("{") + 1, str.IndexOf("}") - str.IndexOf("{") - 1);
        varInstance = this[varId];
        return true;
      }
      varInstance = null;
      return false;
    }

    /// <summary>
    /// Keeps declaration order, so the last declared wildcard changes fastest in Iterate.
    /// </summary>
    private static List<EnumerableVariableInstance> GetEnumerableVariableInstances(IList<VariableInstance> varInstances)
    {
      List<EnumerableVariableInstance> list = new List<EnumerableVariableInstance>();
      foreach (VariableInstance varInstance in varInstances)
      {
        EnumerableVariableInstance instance = varInstance as EnumerableVariableInstance;
        if (instance != null)
        {
          list.Add(instance);
        }
      }
      return list;
    }

    /// <summary>
    /// Recomputes everything declared after the changed variable at the current level. Wildcards
    /// are re-resolved and reset, since their paths may use the changed value. New working values
    /// join the level's dependencies once.
    /// </summary>
    private void VariableUpdated(VariableInstance updatedVariableInstance)
    {
      int stackLevel = this.variableStack.Count;
      List<VariableInstance> instances = this.stackLevelOrder[stackLevel];
      for (int i = instances.IndexOf(updatedVariableInstance) + 1; i < instances.Count; ++i)
      {
        IWorkingValue wValue = ReEvaluate(instances[i], true);
        if (wValue != null && !this.dependencies[stackLevel].Contains(wValue))
        {
          this.dependencies[stackLevel].Add(wValue);
        }
      }
    }

    /// <summary>
    /// Returns the working value read, or null for simple values and wildcards. With resetWildcards
    /// false, a wildcard is left untouched. With true, its names are resolved anew and copied into
    /// the existing instance, so references held in stackLevelOrder and the iteration cache stay
    /// valid.
    /// </summary>
    private IWorkingValue ReEvaluate(VariableInstance varInstance, bool resetWildcards)
    {
      DataModelValue dataModelValueVarDef = varInstance.Variable as DataModelValue;
      if (dataModelValueVarDef != null)
      {
        IWorkingValue wValue;
        varInstance.Value = GetValue(dataModelValueVarDef, out wValue);
        return wValue;
      }
      SimpleValue simpleValueVarDef = varInstance.Variable as SimpleValue;
      if (simpleValueVarDef != null)
      {
        varInstance.Value = GetValue(simpleValueVarDef);
        return null;
      }
      DataModelWildcard dataModelWildcardVarDef = varInstance.Variable as DataModelWildcard;
      if (dataModelWildcardVarDef != null && resetWildcards)
      {
        EnumerableVariableInstance enumInstance = (EnumerableVariableInstance)varInstance;
        EnumerableVariableInstance newEnumInstance = (EnumerableVariableInstance)CreateInstance(dataModelWildcardVarDef);
        enumInstance.Representation = newEnumInstance.Representation;
        enumInstance.Reset();
        enumInstance.SetInitialValue();
      }
      return null;
    }
    
    /// <summary>
    /// Copies levels bottom up, so the pushes rebuild the same stack order. Each instance, wildcard
    /// ones included, becomes a plain VariableInstance holding its current value, so the snapshot
    /// has no iteration state. Dependency lists are new lists holding the same working values.
    /// </summary>
    internal VariableManager CreateSnapshot()
    {
      VariableManager snapshotManager = new VariableManager(adapter);
      for (int i = 1; i <= variableStack.Count; ++i)
      {
        IDictionary<string, VariableInstance> variableInstances = new Dictionary<string, VariableInstance>();
        List<VariableInstance> orderedInstances = new List<VariableInstance>();
        foreach (VariableInstance varInst in this.stackLevelOrder[i])
        {
          VariableInstance snapshotVariableInstance = new VariableInstance(varInst.Variable, varInst.Value);
          variableInstances.Add(snapshotVariableInstance.Variable.Id, snapshotVariableInstance);
          orderedInstances.Add(snapshotVariableInstance);
        }
        snapshotManager.variableStack.Push(variableInstances);
        snapshotManager.stackLevelOrder[i] = orderedInstances;
        snapshotManager.dependencies[i] = new List<IWorkingValue>(this.dependencies[i]);
      }
      return snapshotManager;
    }

    /// <summary>
    /// ToArray lists the top level first, so index i maps to depth Length - i. Levels are rebuilt
    /// from the bottom, and each variable is re-evaluated before it is added, which gives the same
    /// visibility as PushContext. Wildcards are not reset, so they keep their captured value, and
    /// dependencies stay unchanged.
    /// </summary>
    internal void ReEvaluateSnapshot()
    {
      IDictionary<string, VariableInstance>[] snapshotVariableStack = variableStack.ToArray();
      this.variableStack.Clear();
      for (int i = (snapshotVariableStack.Length - 1); i >= 0; i--)
      {
        variableStack.Push(new Dictionary<string, VariableInstance>());
        foreach (VariableInstance variable in this.stackLevelOrder[snapshotVariableStack.Length - i])
        {
          this.ReEvaluate(variable, false);
          variableStack.Peek().Add(variable.Variable.Id, variable);
        }
      }
    }

    /// <summary>
    /// Returns the first public method of the named type that carries an
    /// AdapterStringModifierAttribute with the requested id. An unresolved type or no match gives
    /// null. Nothing is cached, so the search repeats on every evaluation.
    /// </summary>
    private static MethodInfo GetCustomStringModifier(CustomActionSource customAction)
    {
      Type type = AssemblyLoader.GetType(customAction.TypeName);
      if (type != null)
      {
        foreach (MethodInfo method in type.GetMethods())
        {
          foreach (object attribute in method.GetCustomAttributes(typeof(AdapterStringModifierAttribute), false))
          {
            AdapterStringModifierAttribute stringModifierAttr = attribute as AdapterStringModifierAttribute;
            if (stringModifierAttr != null)
            {
              if (stringModifierAttr.StringModifierId == customAction.ActionId)
              {
                return method;
              }
            }
          }
        }
      }
      return null;
    }
  }
}
