/*
 * Loads a pattern description file once, inside the constructor, and exposes the deserialized
 * patterns and group mapping as read-only properties. LoadFromXmlFile first builds a sibling name
 * by replacing the path's extension with ".*". If FileInfo reports that name as existing, it is
 * loaded through CuteIO.XmlDocument. Otherwise the given path is parsed with
 * System.Xml.XmlDocument. Both routes turn the document back into a string and hand it to
 * PatternDeserializer, which supplies both results.
 */
namespace ChuckCore.LoadSave
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using ChuckCore.Model.Patterns;
    using CuteIO;

    /// <summary>
    ///     This class will load an xml pattern file.
    /// </summary>
    public class DescriptionFileLoader
    {
        private readonly string _filePath;
        private GroupPatternMapping _groupPatternMapping;
        private List<CPattern> _patterns;

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="path"></param>
        public DescriptionFileLoader(string path)
        {
            _filePath = path;

            // Loading runs in the constructor, so a missing or malformed file makes construction
            // throw and no half-filled loader exists.
            LoadFromXmlFile();
        }

        public List<CPattern> Patterns
        {
            get { return _patterns; }
        }

        public GroupPatternMapping GroupPatternMapping
        {
            get { return _groupPatternMapping; }
        }

        public string FilePath
        {
            get { return _filePath; }
        }

        private void LoadFromXmlFile()
        {
            var fileInf = new FileInfo(_filePath);
            // String.Replace swaps every occurrence of the extension text, for example
            // "C:\p\a.xml" becomes "C:\p\a.*". A path with no extension gives an empty Extension,
            // which Replace rejects with an ArgumentException.
            string newFileName = _filePath.Replace(fileInf.Extension, ".*");
            var revealedFileInf = new FileInfo(newFileName);
            if (revealedFileInf.Exists)
            {
                LoadFromRevealedZipFile(revealedFileInf);
            }
            else
            {
                if (!File.Exists(_filePath))
                {
                    // This check applies only on the plain-XML route, after the ".*" name was not
                    // found.
                    throw new FileNotFoundException("Description file [" + _filePath + "] doesn't exist");
                }

                // The stream is disposed as soon as parsing finishes, so the file is not held open
                // afterwards.
                using (Stream fs = File.OpenRead(_filePath))
                {
                    LoadFromStream(fs);
                }
            }
        }

        private void LoadFromStream(Stream fs)
        {
            var doc = new System.Xml.XmlDocument();
            // With no resolver, the document does not fetch external resources such as a
            // referenced DTD while loading.
            doc.XmlResolver = null;
            doc.Load(fs);
            // InnerXml re-serializes the parsed document, because PatternDeserializer reads from a
            // TextReader.
            var reader = new StringReader(doc.InnerXml);
            var patternDeserializer = new PatternDeserializer(reader);
            _patterns = patternDeserializer.Patterns;
            _groupPatternMapping = patternDeserializer.GroupPatternMapping;
        }

        private void LoadFromRevealedZipFile(FileInfo revealedFileInfo)
        {
            var doc = new CuteIO.XmlDocument();
            doc.Load(revealedFileInfo.FullName);
            var reader = new StringReader(doc.InnerXml);
            var patternDeserializer = new PatternDeserializer(reader);
            _patterns = patternDeserializer.Patterns;
            _groupPatternMapping = patternDeserializer.GroupPatternMapping;
        }
    }
}
