/*
 * Converts tasks in both directions between a "Task" XML element and an Exchange Web Services
 * TaskType. GetProperties reads the child elements of the node given to the constructor into an
 * existing TaskType, and GetXml builds a new "Task" element from a TaskType. Recurrence is handled
 * in both directions by the recurrence parser that the base class creates. Dates are read and
 * written with the German culture, and percentages with culture-independent number formatting, so
 * both directions agree on the text format.
 */
using injector.eswrapper.ExchangeWebServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Globalization;

namespace injector.eswrapper.xmlparser
{
    /// <summary>
    /// Zuständiger XmlParser für Aufgaben.
    /// </summary>
    internal class XmlTaskParser : XmlParserWithRecurrence
    {

        /// <summary>
        /// The node may be null here; GetProperties then returns NoNode until a node is available.
        /// The constructor also fixes the item class that GetProperties stamps on every task it
        /// fills.
        /// </summary>
        public XmlTaskParser(XmlNode node = null, ExchangeVersionType ver = ExchangeVersionType.Exchange2013)
            : base()
        {
            SetNode(node);
            m_parserType = ItemTypesEnum.Task;
            m_parserTag = "Task";
            m_classType = "IPM.Task";
            this.verES = ver;
        }

        /// <summary>
        /// Fügt an item (das in BaseItemId zur Verfügung gestellt wird)
        /// die XmlTask in den Feldern über.
        /// Gibt ParserError ungleich OK, wenn ein Fehler passiert.
        /// </summary>
        /// <param name="item"></param>
        public override ParserError GetProperties(ref ExchangeWebServices.ItemType item)
        {
            // Without a node, nothing is written to the item.
            if (m_node == null)
            {
                return ParserError.NoNode;
            }
            // The item must be a TaskType; otherwise tt is null and the next line throws.
            TaskType tt = item as TaskType;
            tt.ItemClass = m_classType;

            String value = null;

            value = GetNodeValueIfExist("ActualWork", m_node);
            // A value is applied only when it is non-empty, and only then is its Specified flag
            // set. A text that is not a number makes Convert.ToInt32 throw.
            if (!string.IsNullOrEmpty(value))
            {
                tt.ActualWork = Convert.ToInt32(value);
                tt.ActualWorkSpecified = true;
            }

            tt.BillingInformation = GetNodeValueIfExist("BillingInformation", m_node);

            value = GetNodeValueIfExist("ChangeCount", m_node);
            if (!string.IsNullOrEmpty(value))
            {
                tt.ChangeCount = Convert.ToInt32(value);
            }
            // With no Company children the list is empty, so Companies becomes an empty array;
            // GetXml writes no Companies element for an empty array.
            XmlNodeList companies = m_node.SelectNodes("Companies/Company");
            if (companies != null)
            {
                tt.Companies = new String[companies.Count];
                for (int i = 0; i < companies.Count; i++)
                {
                    tt.Companies[i] = companies[i].InnerText;
                }
            }

            XmlNode xn = m_node.SelectSingleNode("CompleteDate");
            if (xn != null)
            {
                // The date is read in German day-first order, so "03.04.2024" means 3 April. Text
                // in another format makes DateTime.Parse throw.
                tt.CompleteDate = DateTime.Parse(xn.InnerText, new CultureInfo("de-DE", false));
                tt.CompleteDateSpecified = true;
            }

            xn = m_node.SelectSingleNode("DueDate");
            if (xn != null)
            {
                tt.DueDate = DateTime.Parse(xn.InnerText, new CultureInfo("de-DE", false));
                tt.DueDateSpecified = true;
            }

            tt.Mileage = GetNodeValueIfExist("Mileage", m_node);

            value = GetNodeValueIfExist("PercentComplete", m_node);
            if (!string.IsNullOrEmpty(value))
            {
                // A new NumberFormatInfo is culture-independent, so the decimal separator is a
                // point: "37.5" gives 37.5, whatever the machine culture is. This matches the
                // invariant-culture text that GetXml writes.
                tt.PercentComplete = Convert.ToDouble(value, new System.Globalization.NumberFormatInfo());
                tt.PercentCompleteSpecified = true;
            }

            // The recurrence parser's result is assigned as it is, and it replaces any recurrence
            // already on the item.
            tt.Recurrence = m_recurrenceParser.CreateTaskRecurrence("Recurrence", m_node);

            // absender-adresse weiterleiten
            List<ExtendedPropertyType> extProperties = new List<ExtendedPropertyType>();
            // The sender's address and name become two string extended properties. They are added
            // only when the From/EmailAddress node can be turned into an address.
            XmlNode from = m_node.SelectSingleNode("From/EmailAddress");
            if (from != null)
            {
                EmailAddressType address = GetEmailAddress(from);
                if (address != null)
                {
                    extProperties.Add(CreateExtendedProperty(0x0C1F,
                        MapiPropertyTypeType.String, address.EmailAddress));
                    extProperties.Add(CreateExtendedProperty(0x0C1A,
                        MapiPropertyTypeType.String, address.Name));
                }
            }


           
            // The list is passed even when it is empty.
            AddExtendedPropsToItem(ref item, extProperties);

            return ParserError.OK;
        }

        /// <summary>
        /// Gibt den XmlKnoten für die XmlTask zurück,
        /// die vom Item item bereitgestellt wird.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public override XmlNode GetXml(ExchangeWebServices.ItemType item)
        {
            TaskType tt = item as TaskType;
            // The element belongs to m_XmlDoc but is not inserted into it; the caller must append
            // the returned node itself.
            XmlNode taskNode = m_XmlDoc.CreateElement("Task");
            XmlNode node;
            // Each element is written only when its Specified flag is set or its value is
            // non-null, so unset fields leave no empty elements.
            if (tt.ActualWorkSpecified)
            {
                node = taskNode.AppendChild(m_XmlDoc.CreateElement("ActualWork"));
                node.InnerText = tt.ActualWork.ToString();
            }
            if (tt.BillingInformation != null)
            {
                node = taskNode.AppendChild(m_XmlDoc.CreateElement("BillingInformation"));
                node.InnerText = tt.BillingInformation;
            }
            if (tt.ChangeCountSpecified)
            {
                node = taskNode.AppendChild(m_XmlDoc.CreateElement("ChangeCount"));
                node.InnerText = tt.ChangeCount.ToString();
            }
            if (tt.Companies != null && tt.Companies.Length > 0)
            {
                XmlNode companies = taskNode.AppendChild(m_XmlDoc.CreateElement("Companies"));
                foreach (String s in tt.Companies)
                {
                    XmlNode cnode = companies.AppendChild(m_XmlDoc.CreateElement("Company"));
                    cnode.InnerText = s;
                }
            }

            if (tt.CompleteDateSpecified)
            {
                node = taskNode.AppendChild(m_XmlDoc.CreateElement("CompleteDate"));
                // Written in German format, as GetProperties parses it.
                node.InnerText = tt.CompleteDate.ToString(new CultureInfo("de-DE", false));
            }
            if (tt.DueDateSpecified)
            {
                node = taskNode.AppendChild(m_XmlDoc.CreateElement("DueDate"));
                node.InnerText = tt.DueDate.ToString(new CultureInfo("de-DE", false));
            }
            if (tt.IsTeamTaskSpecified)
            {
                node = taskNode.AppendChild(m_XmlDoc.CreateElement("IsTeamTask"));
                // The boolean is written as a number: true becomes "1" and false becomes "0".
                node.InnerText = Convert.ToInt32(tt.IsTeamTask).ToString();
            }
            if (tt.Mileage != null)
            {
                node = taskNode.AppendChild(m_XmlDoc.CreateElement("Mileage"));
                node.InnerText = tt.Mileage;
            }
            if (tt.PercentCompleteSpecified)
            {
                node = taskNode.AppendChild(m_XmlDoc.CreateElement("PercentComplete"));
                // The "G" format with the invariant culture writes 37.5 as "37.5", which
                // GetProperties can read back.
                node.InnerText = tt.PercentComplete.ToString("G", System.Globalization.CultureInfo.InvariantCulture);
            }

            if (tt.StartDateSpecified)
            {
                node = taskNode.AppendChild(m_XmlDoc.CreateElement("StartDate"));
                node.InnerText = tt.StartDate.ToString(new CultureInfo("de-DE", false));
            }
            if (tt.StatusSpecified)
            {
                node = taskNode.AppendChild(m_XmlDoc.CreateElement("Status"));
                // The enum member's name is written, not its numeric value.
                node.InnerText = tt.Status.ToString();
            }
            if (tt.StatusDescription != null)
            {
                node = taskNode.AppendChild(m_XmlDoc.CreateElement("StatusDescription"));
                node.InnerText = tt.StatusDescription;
            }
            if (tt.TotalWorkSpecified)
            {
                node = taskNode.AppendChild(m_XmlDoc.CreateElement("TotalWork"));
                node.InnerText = tt.TotalWork.ToString();
            }
            if (tt.Recurrence != null)
            {
                // The recurrence parser receives the whole item, not only its Recurrence, and its
                // element is added as a child of Task.
                taskNode.AppendChild(this.m_recurrenceParser.GetXml(item));
            }


            return taskNode;
        }
    
    }
}
