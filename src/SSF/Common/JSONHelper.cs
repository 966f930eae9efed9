using System.IO;
using System.Text;
using System.Runtime.Serialization.Json;

namespace IXVEVO.SSF.Common
{
    /// <summary>
    /// provide convenient method to handle json using DataContractJsonSerializer object
    /// </summary>
    public class JsonHelper
    {
        /// <summary>
        /// convert any .net object instance to json string
        /// </summary>
        /// <typeparam name="T">any class</typeparam>
        /// <param name="t">class instance</param>
        /// <returns>json string</returns>
        public static string JsonSerializer<T>(T t) 
        {
            // The serializer is built for the static type T, so a derived instance passed as T
            // needs its type declared as known to the serializer.
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
            MemoryStream ms = new MemoryStream();
            ser.WriteObject(ms, t);
            // ToArray copies the whole buffer whatever the stream position, so no rewind is needed
            // after writing; the bytes are read as UTF-8 to match what the serializer wrote.
            string jsonString = Encoding.UTF8.GetString(ms.ToArray());
            ms.Close();
            return jsonString;
        }

        /// <summary>
        /// convert json string to a .net class instance
        /// </summary>
        /// <typeparam name="T">any: json string must be in correct corresponding with formant the class can handle</typeparam>
        /// <param name="jsonString">json string</param>
        /// <returns>.net class instance</returns>
        public static T JsonDeserialize<T>(string jsonString)
        {
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));
            return (T)ser.ReadObject(ms);
        }

        /// <summary>
        /// Reads from the stream's current position and leaves the stream open; the caller keeps
        /// ownership and must close it.
        /// </summary>
        public static T JsonDeserialize<T>(Stream stream)
        {
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
           return (T)ser.ReadObject(stream);                    
        }

    }
}
