/*
 * Static helpers for reading map-server capability XML. Lookups return an empty string, false, 0
 * or 0.0 when an element or attribute is missing, and the numeric getters also absorb parse
 * failures. GetKeywords and ParseAbstract read either from a parent element, searching all its
 * descendants, or from an element passed directly when the parent is null.
 */
using System;
using System.Collections;
using System.Text;
using System.Xml;

namespace AlnoRex.WMS
{
    class MSFunction
    {
        #region XmlDocument Method
        /// <summary>
        /// GetElementsByTagName searches all descendants, so the first match in document order wins
        /// even when nested deeper; InnerXml keeps child markup and escaped characters.
        /// </summary>
        public static string GetElementString(XmlElement elem, string strElementName)
        {
            XmlNodeList nlist = elem.GetElementsByTagName(strElementName);
            if (nlist == null || nlist.Count == 0)
                return "";
            return nlist[0].InnerXml;
        }
        public static string GetAttributeString(XmlElement elem, string strAttrName)
        {
            XmlAttribute elemAttr = elem.Attributes[strAttrName];
            if (elemAttr == null)
                return "";
            return elemAttr.Value.ToString();
        }
        /// <summary>
        /// Only a value that parses as the integer 1 is true; "true", "2" or unparsable text give
        /// false.
        /// </summary>
        public static bool GetAttributeBool(XmlElement elem, string strAttrName)
        {
            XmlAttribute elemAttr = elem.Attributes[strAttrName];
            try
            {
                if (elemAttr == null)
                    return false;
                return Convert.ToInt32(elemAttr.Value.ToString()) == 1;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public static int GetAttributeInt(XmlElement elem, string strAttrName)
        {
            XmlAttribute elemAttr = elem.Attributes[strAttrName];
            try
            {
                if (elemAttr == null)
                    return 0;
                return Convert.ToInt32(elemAttr.Value.ToString());
            }
            catch (Exception)
            {
                return 0;
            }
        }
        public static double GetAttributeDouble(XmlElement elem, string strAttrName)
        {
            XmlAttribute elemAttr = elem.Attributes[strAttrName];
            try
            {
                if (elemAttr == null)
                    return 0.0;
                return Convert.ToDouble(elemAttr.Value.ToString());
            }
            catch (Exception)
            {
                return 0.0;
            }
        }

        /// <summary>
        /// Version "1.0.0" reads space-separated text from a Keywords element; any other version
        /// reads each Keyword child of KeywordList. If the parent lacks that element, nothing is
        /// added. srv must not be null.
        /// </summary>
        public static void GetKeywords(XmlElement elemParent, XmlElement elemKey, 
            ArrayList aryKeyword, MapServer srv)
        {
            string version = srv.Version;

            switch (version)
            {
                case "1.0.0" :
                    if (elemParent != null)
                    {
                        XmlNodeList nlist = elemParent.GetElementsByTagName("Keywords");
                        if (nlist.Count == 0)
                            return;
                        elemKey = nlist[0] as XmlElement;
                    }

                    // Splitting on single spaces means consecutive spaces add empty keywords.
                    string[] strKeys = elemKey.InnerXml.Trim().Split(" ".ToCharArray());
                    foreach (string strKey in strKeys)
                        aryKeyword.Add(strKey);
                    break;
                
                default :
                    if (elemParent != null)
                    {
                        XmlNodeList nlist = elemParent.GetElementsByTagName("KeywordList");
                        if (nlist.Count == 0)
                            return;
                        elemKey = (nlist[0] as XmlElement);
                    }
                    XmlNodeList nkeylist = elemKey.GetElementsByTagName("Keyword");
                    for (int i = 0; i < nkeylist.Count; i++)
                        aryKeyword.Add((nkeylist[i].InnerXml));
                    break;
            }
        }

        /// <summary>
        /// Example: "\n\tRoads\n\n  Rivers \n" becomes "Roads\r\nRivers\r\n": tabs are removed,
        /// lines trimmed, empty lines dropped, and each kept line ends in CRLF.
        /// </summary>
        public static string ParseAbstract(XmlElement elemParent, XmlElement elemAbst)
        {
            StringBuilder sb = null;
            string delimiter = "\n";
            string[] strAbsts= null;
            string str_abst = "";

            if (elemParent != null)
            {
                XmlNodeList nlist = elemParent.GetElementsByTagName("Abstract");
                // A parent with no Abstract element gives an empty string.
                if (nlist.Count == 0)
                    return "";
                str_abst = nlist[0].InnerXml;
            }
            else
            {
                str_abst = elemAbst.InnerXml;
            }
            strAbsts = str_abst.Split(delimiter.ToCharArray());
            if (strAbsts == null)
                return str_abst;

            sb = new StringBuilder();
            foreach (string abstract_line in strAbsts)
            {
                string new_str = abstract_line.Replace("\t", "");
                new_str = new_str.Trim();
                if (new_str.Length != 0)
                    sb.Append(new_str + "\r\n");
            }
            return sb.ToString();
        }
        #endregion
    }
}
