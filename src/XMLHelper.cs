/*
 * Converts objects to and from XML strings with XmlSerializer, passing the text through UTF-8 byte
 * arrays held in memory streams. SerializeObject decodes the written bytes back into a string.
 * DeserializeObject re-encodes the string as UTF-8 so the serializer reads the same bytes.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace MqIISUtil
{
    public class XMLHelper
    {
        /// <summary>
        /// Convert Byte[] to String
        /// </summary>
        /// <param name="characters"></param>
        /// <returns></returns>
        private static string UTF8ByteArrayToString(Byte[] characters)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetString(characters);
        }


        /// <summary>
        /// Convert String to Byte[]
        /// </summary>
        /// <param name="pXmlString"></param>
        /// <returns></returns>
        private static Byte[] StringToUTF8ByteArray(string pXmlString)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetBytes(pXmlString);
        }

        /// <summary>
        /// SerializeObject
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>  
        public static string SerializeObject<T>(T obj)
        {
            MemoryStream memoryStream = new MemoryStream();
            XmlSerializer xs = new XmlSerializer(typeof(T));
            // Passing false suppresses the byte order mark; with one, the returned string would
            // begin with an invisible U+FEFF character.
            XmlTextWriter textWriter = new XmlTextWriter(memoryStream, new UTF8Encoding(false));
            xs.Serialize(textWriter, obj);
            return UTF8ByteArrayToString(memoryStream.ToArray());
        }

        /// <summary>
        /// DeserializeObject
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>  
        public static T DeserializeObject<T>(string xml)
        {
            XmlSerializer ser = new XmlSerializer(typeof(T));
            MemoryStream memoryStream = new MemoryStream(StringToUTF8ByteArray(xml));
            // XmlSerializer throws InvalidOperationException when the XML does not match T.
            return (T)ser.Deserialize(memoryStream);
        }
    }
}
