/*
 * Guesses a text file's encoding from its byte order mark by reading only the first four bytes,
 * and falls back to ASCII when no known mark matches. In a file shorter than four bytes, the
 * unread bytes stay zero.
 */
using System.IO;
using System.Text;

namespace RalveZo.Common.Utils
{
    public static class TxtUtil
    {
        public static Encoding GetEncoding(string filename)
        {
            byte[] bom = new byte[4];
            using (var file = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                file.Read(bom, 0, 4);
            }

            if (bom[0] == 0x2b && bom[1] == 0x2f && bom[2] == 0x76) return Encoding.UTF7;
            if (bom[0] == 0xef && bom[1] == 0xbb && bom[2] == 0xbf) return Encoding.UTF8;
            // This check must come before the UTF-16LE one, because both marks begin with the same
            // two bytes.
            if (bom[0] == 0xff && bom[1] == 0xfe && bom[2] == 0 && bom[3] == 0) return Encoding.UTF32; //UTF-32LE
            if (bom[0] == 0xff && bom[1] == 0xfe) return Encoding.Unicode; //UTF-16LE
            if (bom[0] == 0xfe && bom[1] == 0xff) return Encoding.BigEndianUnicode; //UTF-16BE
            if (bom[0] == 0 && bom[1] == 0 && bom[2] == 0xfe && bom[3] == 0xff) return new UTF32Encoding(true, true); //UTF-32BE
            return Encoding.ASCII;
        }
    }
}
