/*
 * Custom action "Selftest": from a value named "Selftest Result" plus a suffix, it sets the
 * sibling value "SelftestButton" plus that suffix to true.
 */
namespace torneTec.HostCoreServer.DataModelDisplay.Modifiers{
    using System.Windows.Forms;

    public class SelftestButtonClicked
    {
        private const string SelftestResultNodeName = "Selftest Result";
        private const string SelftestTriggerNodeName = "SelftestButton";

        [AdapterCustomAction("Selftest")]
        public static void PerformSelftest(IWorkingElement workingElement)
        {
            IWorkingValue workingValue = workingElement as IWorkingValue;
            if (workingValue != null)
            {
                // The suffix is everything after the prefix length, so "Selftest Result2" gives
                // "2" and sets "SelftestButton2".
                string triggerNodeSuffix = workingValue.Name.Substring(SelftestResultNodeName.Length);
                IWorkingNode parent = workingValue.Parent as IWorkingNode;
                parent.GetValue(SelftestTriggerNodeName + triggerNodeSuffix).Value = true;
            }
        }
    }
}
