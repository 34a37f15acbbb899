/*
 * Converts an array-valued working value to and from a "; "-separated text, using the current UI
 * culture both ways. The formatter joins each element's IConvertible string form. The parser
 * splits the text and requires exactly as many tokens as the current array has elements. It then
 * converts each token into a clone of that array. Bad user text is reported through an IMessage
 * and a false return, while a value that is not an array throws ArgumentException in both methods.
 */
namespace torneTec.HostCoreServer.DataModelDisplay.Modifiers{
    using System;
    using System.Text;
    using System.Windows.Forms;
    using System.Threading;
    using torneTec.Common.MessageHandler;
    using torneTec.Common.MessageHandler.MessageWrapper;
    using torneTec.HostCoreServer.DataModelDisplay.Messages;

    public class VectorInputFormatter
    {
        /// <summary>
        /// The formatter writes "; ", but the parser splits on ";" alone and trims each token, so
        /// "1;2" and "1; 2" both parse.
        /// </summary>
        private const string SEPARATOR = "; ";
        
        [AdapterCustomValueFormatter("VectorStringFormatter")]
        public static string CreateVectorStringFromArray(IWorkingValue workingValue)
        {
            System.Array valueArray = workingValue.Value as System.Array;
            if(valueArray == null)
            {
                throw new ArgumentException("The working value's value must be an array");
            }

            // Using the same culture in both methods keeps a round trip consistent; under a
            // culture with a decimal comma, 1.5 formats as "1,5" and parses back.
            IFormatProvider format =  Thread.CurrentThread.CurrentUICulture;

            StringBuilder vectorStringBuilder = new StringBuilder();
            foreach(object elem in valueArray)
            {
                // An element that is null or does not implement IConvertible throws here instead
                // of being skipped.
                vectorStringBuilder.Append(((IConvertible)elem).ToString(format));
                vectorStringBuilder.Append(SEPARATOR);
            }

            string vectorString =  vectorStringBuilder.ToString();
            // Example: {1, 2} builds "1; 2; " and is cut to "1; 2"; an empty array yields "" and
            // skips the cut.
            if (vectorString.Length > 1)
            {
                // remove last separator
                vectorString = vectorString.Substring(0, vectorString.Length - SEPARATOR.Length);
            }

            return vectorString;
        }

        
        [AdapterCustomValueParser("VectorStringParser")]
        public static bool TryParse(IWorkingValue workingValue, string vectorString, out object value, out IMessage errorMessage)
        {
            errorMessage = null;
            // get a copy of the arrayelement, since we don't want to destroy the original 
            // node
            System.Array currentArray = workingValue.Value as System.Array;
            if(currentArray == null)
            {
                throw new ArgumentException("The working value's value must be an array");
            }
            
            Type elementType = currentArray.GetType().GetElementType();
            IFormatProvider format =  Thread.CurrentThread.CurrentUICulture;

            // split into tokens
            string[] vectorElements = vectorString.Split(new string[] { SEPARATOR.Trim() }, StringSplitOptions.None);
            int newVectorSize = vectorElements.Length;

            int oldVectorSize = currentArray.Length;

            if (newVectorSize != oldVectorSize)
            {
                // The error message is read from the context before both the context and the
                // wrapper are disposed.
                using (MessageWrapper wrapper = new MessageWrapper(
                    DataModelDisplayAdapter.MainModuleNumber,
                    DataModelDisplayAdapter.SubModuleNumber,
                    DataModelDisplayAdapter.ModuleName))
                {

                    using (IContext context = wrapper.CreateContext(
                        new InputVectorSizeMismatch(newVectorSize, oldVectorSize)))
                    {
                        // propagate error
                        errorMessage = context.ContextMessage;
                    }
                }
                value = null;
                return false;                
            }

            // The working value's own array is left unchanged; only the returned clone receives
            // the parsed elements.
            Array newArray = currentArray.Clone() as Array;


            try
            {
                for (int elemIndex = 0; elemIndex < vectorElements.Length; elemIndex++)
                {
                    newArray.SetValue(Convert.ChangeType(vectorElements[elemIndex].Trim(), elementType, format), elemIndex);
                }
            }
            catch (FormatException)
            {
                using (MessageWrapper wrapper = new MessageWrapper(
                    DataModelDisplayAdapter.MainModuleNumber,
                    DataModelDisplayAdapter.SubModuleNumber,
                    DataModelDisplayAdapter.ModuleName))
                {

                    using (IContext context = wrapper.CreateContext(
                        new ParseVectorStringError(elementType.Name)))
                    {
                        // propagate error
                        errorMessage = context.ContextMessage;
                    }
                }
                value = null;
                return false;
            }
            catch (OverflowException)
            {
                // Overflow, such as "300" for a byte array, is reported with the same message as a
                // format failure.
                using (MessageWrapper wrapper = new MessageWrapper(
                    DataModelDisplayAdapter.MainModuleNumber,
                    DataModelDisplayAdapter.SubModuleNumber,
                    DataModelDisplayAdapter.ModuleName))
                {

                    using (IContext context = wrapper.CreateContext(
                        new ParseVectorStringError(elementType.Name)))
                    {
                        // propagate error
                        errorMessage = context.ContextMessage;
                    }
                }
                value = null;
                return false;
            }
            
            // value is the new array only on success; every failure path sets it to null.
            value = newArray;
            return true;
        }
    }
}
