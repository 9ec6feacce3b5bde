// Stand-in for Silverlight's System.Windows.Markup.XamlReader and XamlParseException (Windows Phone 8 SDK).
using System;

namespace System.Windows.Markup
{
    public static class XamlReader
    {
        /// <summary>Creates the object tree the XAML text describes (it must declare its xmlns).</summary>
        public static object Load(string xaml)
        {
            return XamlLoader.Load(xaml);
        }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException() { }
        public XamlParseException(string message) : base(message) { }
        public XamlParseException(string message, Exception innerException) : base(message, innerException) { }
        public XamlParseException(string message, int lineNumber, int linePosition, Exception innerException = null)
            : base(message + " [Line: " + lineNumber + " Position: " + linePosition + "]", innerException)
        {
            LineNumber = lineNumber;
            LinePosition = linePosition;
        }
        public int LineNumber { get; private set; }
        public int LinePosition { get; private set; }
    }
}
