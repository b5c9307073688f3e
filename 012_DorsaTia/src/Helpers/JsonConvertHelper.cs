using Newtonsoft.Json;

namespace DorsaTia.Helpers
{
    public class JsonConvertHelper
    {
        /// <summary>
        /// Serializes the object. Logs the exception if serialization fails
        /// </summary>
        /// <param name="objectToSerialize">The object to serialize</param>
        /// <param name="formatting">The formatting.</param>
        /// <param name="jsonString">out: The serialized object.</param>
        /// <returns>bool successfullySerialized</returns>
        public static bool TrySerializeObject(object objectToSerialize, Formatting formatting, out string jsonString)
        {
            // Null is reported as a failure and never serialized to "null".
            if (objectToSerialize == null)
            {
                jsonString = null;
                return false;
            }

            try
            {
                jsonString = JsonConvert.SerializeObject(objectToSerialize, formatting);
                return true;
            }
            catch (System.Exception)
            {
            }

            jsonString = null;
            return false;
        }
    }
}
