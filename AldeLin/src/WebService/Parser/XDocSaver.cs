using System.IO;
using System.Xml.Linq;
using AldeLin.Utils;

namespace AldeLin.WebService.Parser
{
    /// <summary>
    /// Saves schema items by writing the parsed SOAP reply to the target path, so the same parsers
    /// read it back when the configuration is loaded offline.
    /// </summary>
    public class XDocSaver : ISchemaItemSave
    {
        private readonly XDocument _Document;

        public XDocSaver(XDocument document)
        {
            _Document = document;
        }

        void ISchemaItemSave.Save(string path)
        {
            using (Stream stream = MNPlatform.Inst.SystemFileHelper.OpenFile(path, MNFileAccess.WriteNew))
            {
                _Document.Save(stream);
            }
        }
    }
}
