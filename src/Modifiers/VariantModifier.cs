namespace torneTec.HostCoreServer.DataModelDisplay.Modifiers{
    using System.Windows.Forms;

    public class VariantModifier
    {
        /// <summary>
        /// Ensures, that single-digit new variant numbers are preceded by leading zero.
        /// For example: A 0 would be transformed to a 00.
        /// </summary>
        /// <param name="variantString">Value of the "New Variant" cell.</param>
        /// <returns>The resulting variant number.</returns>
        [AdapterStringModifier("VariantModifier")]
        public static string FillVariantNr(string variantString)
        {
            if (variantString != null)
            {
                if (variantString.Length == 1)
                {
                    // The int 0 is concatenated as text, so "5" becomes "05"; longer strings and
                    // null stay unchanged.
                    variantString = 0 + variantString;
                }
            }
            return variantString;
        }
    }
}
