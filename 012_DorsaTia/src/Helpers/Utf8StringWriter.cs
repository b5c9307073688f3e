/*
 * A StringWriter that reports UTF-8, so serializers write a UTF-8 XML declaration.
 */
using System.IO;
using System.Text;

namespace DorsaTia.Helpers
{
    public class Utf8StringWriter : StringWriter
    {
        public override Encoding Encoding => Encoding.UTF8;
    }
}
