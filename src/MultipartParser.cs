using System.IO;
using System.Collections.Generic;
using System.Text;

namespace Wikiexe
{
    /// <summary>
    /// Provides parsing capabilities for multipart HTTP messages.
    /// </summary>
    public static class MultipartParser
    {
        #region innerclass
        public class Part
        {
            public byte[] data;
            public string partHeader;

            public string UtfData
            {
                get
                {
                    return Encoding.UTF8.GetString(data);
                }
            }

            public string Name
            {
                get
                {
                    return TextTools.SubstringBetween(partHeader, "name=\"", "\"");
                }
            }

            public string FileName
            {
                get
                {
                    return TextTools.SubstringBetween(partHeader, "filename=\"", "\"");
                }
            }
        }
        #endregion
        /// <summary>
        /// Convert the multipart HTTP text to a Dictionary.
        /// </summary>
        public static Dictionary<string, string> MyParseMultipart(string multipart, string contentType)
        {
            Dictionary<string, string> mp = new Dictionary<string, string>();
            string boundary = contentType.Remove(0, contentType.IndexOf("boundary=") + "boundary=".Length);
            boundary = "--" + boundary;
            int pos = multipart.IndexOf(boundary);
            while (true)
            {
                StringReader sr = new StringReader(multipart.Substring(pos));
                string a;		// key-value pair: key
                string b;		// key-value pair: value
                string c;		// key-value pair
                string d;		// key-value pair
                sr.ReadLine();	// boundary line
                c = sr.ReadLine();
                a = c.Substring(c.IndexOf("name=\"") + "name=\"".Length);
                a = a.Remove(a.Length - 1, 1);
                d = sr.ReadLine();
                b = sr.ReadToEnd();
                b = b.Substring(0, b.IndexOf(boundary) - 2);
                mp.Add(a, b);
                if (multipart.IndexOf(boundary + "--") == multipart.IndexOf(boundary, pos + 1))
                {
                    break;
                }
                pos = multipart.IndexOf(boundary, pos + 1);
            }
            return mp;
        }
        /// <summary>
        /// Parse multipart converting all data to byte[].
        /// </summary>
        public static Dictionary<string, Part> MyParseMultipart2(byte[] multipartb, string contentType)
        {
            Encoding e = Encoding.GetEncoding(1252);
            string multipart = e.GetString(multipartb);
            List<Part> parts = new List<Part>();
            string boundary = contentType.Remove(0, contentType.IndexOf("boundary=") + "boundary=".Length);
            boundary = "--" + boundary;
            int pos = multipart.IndexOf(boundary);
            while (true)
            {
                StringReader sr = new StringReader(multipart.Substring(pos));
                string partHeader;
                string bounda;
                string partContentType;
                string d;
                sr.ReadLine();	// boundary line
                partHeader = sr.ReadLine();
                partContentType = sr.ReadLine();
                string kvp = null;
                if (partContentType.StartsWith("Content-Type"))
                {
                    kvp = partContentType;
                    bounda = sr.ReadLine();
                }
                d = sr.ReadToEnd();
                d = d.Substring(0, d.IndexOf(boundary) - 2);
                Part part = new Part();
                part.data = e.GetBytes(d);
                part.partHeader = partHeader;
                parts.Add(part);
                if (multipart.IndexOf(boundary + "--") == multipart.IndexOf(boundary, pos + 1))
                {
                    break;
                }
                pos = multipart.IndexOf(boundary, pos + 1);
            }

            Dictionary<string, Part> mapnametopart = new Dictionary<string, Part>();
            foreach (Part osi in parts)
            {
                var p = osi;
                mapnametopart.Add(p.Name, p);
            }

            return mapnametopart;
        }
    }
}
