using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using ChuckCore.Model.Patterns;
using ChuckCore.Model;

namespace ChuckCore.Patterns
{
    /// <summary>
    /// Writes patterns in the same WgoPatterns layout that PatternDeserializer reads.
    /// </summary>
    public class PatternSerializer
    {
        private readonly List<CPattern> _patterns;

        public PatternSerializer(List<CPattern> patterns)
        {
            _patterns = patterns;
        }
        public void ConvertToXmlDoc(XmlWriter xmlWriter)
        {
            try
            {
                // This regroups the patterns into typed lists; only pattern types known to
                // WgoPatterns are written.
                var wgoPatterns = new WgoPatterns(_patterns);
                var x = new XmlSerializer(wgoPatterns.GetType());
                x.Serialize(xmlWriter, wgoPatterns);
            }
            catch (System.Exception e)
            {
                // Errors are shown in a message box and thrown on, so callers see that the writer
                // may hold partial XML.
                MessageBox.Show(e + System.Environment.NewLine + e.StackTrace);
                throw;
            }
        }
    }
}
