// Stand-in for the host's property grid controls (torneTec.Common.PropertyConfiguration.Controls):
// each control keeps what it was made with; the info bar keeps its items.
using System.Collections.Generic;

namespace torneTec.Common.PropertyConfiguration.Controls
{
    public interface IPropertyCtrl
    {
    }

    public class PropertyTextboxCtrl : IPropertyCtrl
    {
        public PropertyTextboxCtrl(bool multiline)
        {
            Multiline = multiline;
        }

        public bool Multiline { get; private set; }
    }

    public class PropertyListboxCtrl : IPropertyCtrl
    {
        public PropertyListboxCtrl(string[] displayValues)
        {
            DisplayValues = displayValues;
        }

        public string[] DisplayValues { get; private set; }
    }

    public class PropertyCheckboxCtrl : IPropertyCtrl
    {
        public PropertyCheckboxCtrl(string[] displayValues, bool threeState)
        {
            DisplayValues = displayValues;
            ThreeState = threeState;
        }

        public string[] DisplayValues { get; private set; }
        public bool ThreeState { get; private set; }
    }

    public class PropertyMultilineTextboxCtrl : IPropertyCtrl
    {
    }

    public class PropertyRadioButtonCtrl : IPropertyCtrl
    {
        public PropertyRadioButtonCtrl(string[] displayValues)
        {
            DisplayValues = displayValues;
        }

        public string[] DisplayValues { get; private set; }
    }

    public class PropertyTrackBarCtrl : IPropertyCtrl
    {
        public PropertyTrackBarCtrl(bool showValue, string text)
        {
            ShowValue = showValue;
            Text = text;
        }

        public bool ShowValue { get; private set; }
        public string Text { get; private set; }
    }

    public class PropertyUpDownCtrl : IPropertyCtrl
    {
    }

    public class PropertyCustomCtrl : IPropertyCtrl
    {
        public PropertyCustomCtrl(bool editable, string buttonText, object value)
        {
            Editable = editable;
            ButtonText = buttonText;
            Value = value;
        }

        public bool Editable { get; private set; }
        public string ButtonText { get; private set; }
        public object Value { get; private set; }
    }

    public class PropertyConfigurationInfoBarItem
    {
        public PropertyConfigurationInfoBarItem(string label)
            : this(label, string.Empty)
        {
        }

        public PropertyConfigurationInfoBarItem(string label, string value)
        {
            Label = label;
            Value = value;
            Visible = true;
        }

        public string Label { get; set; }
        public string Value { get; set; }
        public bool Visible { get; set; }
    }

    public class PropertyConfigurationInfoBar
    {
        private readonly List<PropertyConfigurationInfoBarItem> items = new List<PropertyConfigurationInfoBarItem>();

        public void AddItem(PropertyConfigurationInfoBarItem item)
        {
            items.Add(item);
        }

        public IList<PropertyConfigurationInfoBarItem> InfoBarItems
        {
            get { return items; }
        }

        public int Count
        {
            get { return items.Count; }
        }

        public bool Visible { get; set; }
    }
}
