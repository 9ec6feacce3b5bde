// Stand-in for Silverlight's System.Xml.XmlXapResolver: resolves a relative name to the file next to the app's assembly (dornedex.dll), the stand-in's XAP.
using System.IO;
using System.Reflection;

namespace System.Xml
{
    public class XmlXapResolver : XmlResolver
    {
        static string AppFolder()
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                if (a.GetName().Name == "dornedex" && !string.IsNullOrEmpty(a.Location)) return Path.GetDirectoryName(a.Location);
            return AppContext.BaseDirectory;
        }

        public override Uri ResolveUri(Uri baseUri, string relativeUri)
        {
            if (relativeUri.Contains("://")) return new Uri(relativeUri);
            if (baseUri != null && baseUri.IsAbsoluteUri) return new Uri(baseUri, relativeUri);
            return new Uri(Path.Combine(AppFolder(), relativeUri.TrimStart('/').Replace('/', Path.DirectorySeparatorChar)));
        }

        public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
        {
            if (ofObjectToReturn != null && ofObjectToReturn != typeof(Stream) && ofObjectToReturn != typeof(object))
                throw new XmlException("Unsupported entity type " + ofObjectToReturn);
            if (!absoluteUri.IsFile) throw new XmlException("Only files of the application can be resolved: " + absoluteUri);
            return File.OpenRead(absoluteUri.LocalPath);
        }
    }
}
