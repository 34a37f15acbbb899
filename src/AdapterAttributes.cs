namespace torneTec.HostCoreServer.DataModelDisplay{
    using System;

    /// <summary>
    /// Marks a static string modifier that a layout's CustomStringModifier names by id.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class AdapterStringModifierAttribute : Attribute
    {
        private readonly string stringModifierId;

        public AdapterStringModifierAttribute(string stringModifierId)
        {
            this.stringModifierId = stringModifierId;
        }

        public string StringModifierId
        {
            get { return stringModifierId; }
        }
    }

    /// <summary>
    /// Marks a custom action that a layout's button or context menu entry names by id.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class AdapterCustomActionAttribute : Attribute
    {
        private readonly string actionId;

        public AdapterCustomActionAttribute(string actionId)
        {
            this.actionId = actionId;
        }

        public string ActionId
        {
            get { return actionId; }
        }
    }

    /// <summary>
    /// Marks a custom value formatter that a layout's CustomStringTextbox names by id.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class AdapterCustomValueFormatterAttribute : Attribute
    {
        private readonly string formatterId;

        public AdapterCustomValueFormatterAttribute(string formatterId)
        {
            this.formatterId = formatterId;
        }

        public string FormatterId
        {
            get { return formatterId; }
        }
    }

    /// <summary>
    /// Marks a custom value parser that a layout's CustomStringTextbox names by id.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class AdapterCustomValueParserAttribute : Attribute
    {
        private readonly string parserId;

        public AdapterCustomValueParserAttribute(string parserId)
        {
            this.parserId = parserId;
        }

        public string ParserId
        {
            get { return parserId; }
        }
    }
}
