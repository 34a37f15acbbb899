/*
 * String modifier registered as "DsNrModifier" that strips a leading "DS"; null and unprefixed
 * strings come back unchanged.
 */
namespace torneTec.HostCoreServer.DataModelDisplay.Modifiers{

    public class DSNumberModifier
    {
        const string dsNumberPrefix = "DS";
        [AdapterStringModifier("DsNrModifier")]
        public static string RemoveDsFromTornetecNumber(string dsString)
        {
            if (dsString != null)
            {
                if (dsString.StartsWith(dsNumberPrefix))
                {
                    // Example: "DS1234" becomes "1234", while "ds1234" is returned as is because
                    // the match is case-sensitive.
                    return dsString.Substring(dsNumberPrefix.Length);
                }
            }

            return dsString;
        }
    }
}
