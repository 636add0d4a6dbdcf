/*
 * Splits a multipart/form-data body at the boundary taken from the Content-Type header.
 * MyParseMultipart takes decoded text and returns field name to string, while
 * MyParseMultipartParts takes raw bytes and returns field name to Part, keeping each part's bytes
 * and its Content-Disposition line. Both step from one boundary to the next, read a fixed number
 * of header lines and cut the value before the next boundary. They stop when that next boundary is
 * the closing one, and a repeated field name makes Dictionary.Add throw.
 */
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
                    // Takes the first name=" in the header; in name="f"; filename="a.txt" that
                    // gives f.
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
            // For "multipart/form-data; boundary=XYZ" this leaves "XYZ", and the separator in the
            // body becomes "--XYZ".
            string boundary = contentType.Remove(0, contentType.IndexOf("boundary=") + "boundary=".Length);
            boundary = "--" + boundary;
            int pos = multipart.IndexOf(boundary);
            while (true)
            {
                StringReader sr = new StringReader(multipart.Substring(pos));
                string key;
                string value;
                string partHeader;
                sr.ReadLine();	// boundary line
                partHeader = sr.ReadLine();
                // From name="wpSummary" this leaves wpSummary" and the next line drops the final
                // quote, so the name must end the header line.
                key = partHeader.Substring(partHeader.IndexOf("name=\"") + "name=\"".Length);
                key = key.Remove(key.Length - 1, 1);
                sr.ReadLine();	// blank line
                value = sr.ReadToEnd();
                // The 2 removed characters are the CRLF that comes before the next boundary line.
                value = value.Substring(0, value.IndexOf(boundary) - 2);
                mp.Add(key, value);
                // When the next boundary after pos is the start of "--XYZ--", the part just read
                // was the last one.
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
        public static Dictionary<string, Part> MyParseMultipartParts(byte[] multipartb, string contentType)
        {
            // A single-byte encoding keeps one char per byte, so text cut from this string is
            // turned back into bytes with the same encoding.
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
                string partContentType;
                string content;
                sr.ReadLine();	// boundary line
                partHeader = sr.ReadLine();
                // File parts carry a Content-Type line followed by a blank line. Plain fields have
                // only the blank line, which this read has already consumed.
                partContentType = sr.ReadLine();
                if (partContentType.StartsWith("Content-Type"))
                {
                    sr.ReadLine();	// blank line
                }
                content = sr.ReadToEnd();
                content = content.Substring(0, content.IndexOf(boundary) - 2);
                Part part = new Part();
                part.data = e.GetBytes(content);
                part.partHeader = partHeader;
                parts.Add(part);
                if (multipart.IndexOf(boundary + "--") == multipart.IndexOf(boundary, pos + 1))
                {
                    break;
                }
                pos = multipart.IndexOf(boundary, pos + 1);
            }

            Dictionary<string, Part> mapnametopart = new Dictionary<string, Part>();
            foreach (Part p in parts)
            {
                mapnametopart.Add(p.Name, p);
            }

            return mapnametopart;
        }
    }
}
