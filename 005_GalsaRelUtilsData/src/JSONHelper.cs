/*
 * Converts objects to JSON text and back with JavaScriptSerializer, making a new serializer on
 * each call. Any failure is rethrown as a plain Exception whose message starts with the declaring
 * type and method name.
 */
using System;
using System.Web.Script.Serialization;
using System.Reflection;

namespace GalsaRel.Utils.Data
{
    public class JSONHelper
    {
        public static string SerializeToJSON(object obj)
        {
            try
            {
                // A null object gives back null instead of the JSON text "null".
                if (obj != null)
                {
                    JavaScriptSerializer jss = new JavaScriptSerializer();
                    return jss.Serialize(obj);
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                // For example, the message reads "GalsaRel.Utils.Data.JSONHelper.SerializeToJSON:
                // " followed by the original message.
                throw new Exception(string.Format("{0}.{1}: {2}",
                                MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        public static T DeserializeFromJSON<T>(string json)
        {
            try
            {
                JavaScriptSerializer jss = new JavaScriptSerializer();
                // Parse and type-conversion errors reach the catch below, which keeps only their
                // message.
                return jss.Deserialize<T>(json);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}",
                    MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
    }
}
