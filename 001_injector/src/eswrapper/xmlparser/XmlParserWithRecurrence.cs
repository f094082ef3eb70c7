using injector.eswrapper.ExchangeWebServices;

namespace injector.eswrapper.xmlparser
{
    /// <summary>
    /// Zwischenschicht für Element der von einem XmlParserRecurrence geparsed werden kann.
    /// </summary>
    internal abstract class XmlParserWithRecurrence : XmlParser
    {

        /// <summary>
        /// Shared recurrence parser that derived parsers use to read and write the Recurrence part
        /// of their items.
        /// </summary>
        protected XmlParserRecurrence m_recurrenceParser;

        public XmlParserWithRecurrence()
            : base()
        {
            m_recurrenceParser = new XmlParserRecurrence();
        }
    }
}
