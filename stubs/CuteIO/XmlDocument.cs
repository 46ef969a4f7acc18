// Stand-in for the CuteIO library's XmlDocument: loads the XML document held in a zip archive
// (the first entry of the archive), read with DotNetZip.
using System.IO;
using Ionic.Zip;

namespace CuteIO
{
    public class XmlDocument
    {
        public string InnerXml { get; private set; }

        public void Load(string path)
        {
            using (ZipFile zip = ZipFile.Read(path))
            using (MemoryStream stream = new MemoryStream())
            {
                foreach (ZipEntry entry in zip)
                {
                    if (entry.IsDirectory)
                    {
                        continue;
                    }
                    entry.Extract(stream);
                    break;
                }
                stream.Position = 0;
                System.Xml.XmlDocument document = new System.Xml.XmlDocument();
                document.XmlResolver = null;
                document.Load(stream);
                InnerXml = document.InnerXml;
            }
        }
    }
}
