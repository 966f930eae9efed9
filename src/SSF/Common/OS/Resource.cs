using System.IO;

namespace IXVEVO.SSF.Common.OS
{
    /// <summary>
    /// The files embedded for the OS scan parameter.
    /// </summary>
    internal class Resource
    {
        /// <summary>
        /// The bytes of OSParams.json.
        /// </summary>
        internal static byte[] OSParams
        {
            get
            {
                using (Stream stream = typeof(Resource).Assembly.GetManifestResourceStream("IXVEVO.SSF.Common.OS.OSParams.json"))
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    stream.CopyTo(memoryStream);
                    return memoryStream.ToArray();
                }
            }
        }
    }
}
