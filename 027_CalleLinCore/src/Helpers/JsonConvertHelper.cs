/*
 * Wraps JsonConvert.SerializeObject so that callers get a bool instead of an exception: null input
 * and any serialization exception both yield false, with jsonString set to null.
 */
using Newtonsoft.Json;
using System;


namespace CalleLin.Core.Helpers
{
    public class JsonConvertHelper
    {
        public static bool TrySerializeObject(object objectToSerialize, Formatting formatting, out string jsonString)
        {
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
            catch (Exception)
            {
            }

            jsonString = null;
            return false;
        }
    }
}
