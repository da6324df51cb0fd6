/*
 * Static helpers shared across the app: reading values from XML nodes, formatting dates for
 * display, and showing modal dialogs owned by MainWindow.Instance. GetAttributeValue turns each
 * absent input (a null element, a missing child, a missing attribute) into an empty string, which
 * callers then parse. The date formatters build on each other, e.g. GetDayDateTime joins the day
 * abbreviation, the "dd MMM yyyy" date and the "HH:mm:ss" time.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using SalaahTimes.AppCode;
using System.Windows;
using System.Xml.XPath;

namespace SalaahTimes.Helper
{
    public static class Common
    {
        #region XML

        /// <summary>
        /// Returns XElement as string value. Likewise XAttributes
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static object GetXmlValue(object value)
        {
            if (value == null)
            {
                return null;
            }

            // Exact type comparison means subclasses of XmlAttribute or XmlElement fall through
            // and are returned unchanged.
            Type type = value.GetType();

            if (type == typeof(XmlAttribute))
            {
                // Handle attribute as per normal.
                return (value as XmlAttribute).Value;
            }
            else if (type == typeof(XmlElement))
            {
                return (value as XmlElement).InnerText;
            }
            else
            {
                return value;
            }
        }

        public static object GetXmlAttributeValue(object value)
        {
            // Unlike GetXmlValue there is no null check, so value must not be null.
            if (value.GetType() == typeof(XmlAttribute))
            {
                return (value as XmlAttribute).Value;
            }

            return value;
        }

        public static string GetAttributeValue(XElement xElement, string element, string attribute)
        {
            if (xElement == null)
            {
                return "";
            }

            // element is an XPath evaluated relative to xElement, e.g. "start" picks the first
            // start child.
            XElement innerElement = string.IsNullOrEmpty(element) ? xElement : xElement.XPathSelectElement(element);

            if (innerElement == null)
            {
                return "";
            }

            XAttribute attr = innerElement.Attribute(attribute);
            if (attr == null)
            {
                return "";
            }

            return attr.Value;
        }

        #endregion

        #region Display

        internal static string GetDay(DateTime date)
        {
            return date.ToString("ddd");
        }

        internal static string GetDate(DateTime date)
        {
            return date.ToString("dd MMM yyyy");
        }
        internal static string GetTime(DateTime date)
        {
            return date.ToString("HH:mm:ss");
        }

        internal static string GetDateTime(DateTime date)
        {
            return GetDate(date) + " " + GetTime(date);
        }

        internal static string GetDayDateTime(DateTime date)
        {
            return GetDay(date) + " " + GetDateTime(date);
        }

        public static void DisplayException(Exception ex)
        {
            DisplayModalDialog(ex.GetType().ToString(), ex.Message + "\r\n" + ex.StackTrace);
        }

        public static void DisplayLog(List<string> logList)
        {
            string logs = null;
            // Each entry is put in front of the text built so far, so the last entry in the list
            // shows first. Because logs starts as null, [a, b] gives "b\r\na\r\n".
            logList.ForEach(log => logs = log + "\r\n" + logs);

            DisplayModalDialog("Log", logs, 700);
        }

        private static void DisplayModalDialog(string title, string msg, double? width = null)
        {
            // When the dialog cannot be shown, the message and title are rethrown together as a
            // plain Exception.
            try
            {
                MessageBoxCustom dialog = new MessageBoxCustom();
                dialog.Owner = MainWindow.Instance;
                dialog.Title = title;
                dialog.lblMessage.Content = msg;
                if (width != null)
                {
                    dialog.Width = width.Value;
                }
                dialog.ShowDialog();
            }
            catch (Exception)
            {
                // windows not ready yet
                throw new Exception(msg + ": " + title);
            }
        }

        /// <summary>
        /// Blocks until the dialog closes and returns nothing; InputBoxCustom saves the entered
        /// value to settings itself.
        /// </summary>
        public static void DisplayModalInput(string title, string inputLabel, string inputValue)
        {
            InputBoxCustom dialog = new InputBoxCustom(inputLabel, inputValue);
            dialog.Owner = MainWindow.Instance;
            dialog.Title = title;
            dialog.ShowDialog();
        }

        #endregion
    }
}
