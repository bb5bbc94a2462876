using System;
using System.Xml;
using System.IO;
using System.Collections;

namespace Microsoft.MetadirectoryServices.ERP
{
	// A class with methods and properities that deal the 
	// ERPMA configuration data.  The configuration is stored 
	// as a XML blob in the management agent.  The blob can and
	// should contain one or more XML sections that contain 
	// name/value pair attributes.  The point of the XML blob is
	// to store unstructured data in the configuration of the
	// management agent.  Typical usage of this would be to 
	// control logging, etc.
	internal class AppSettingsParser
	{
		// xml nodes, attribute and data matching constants
		//
		// xml blob root node
		private const string CONFIG_SECTION_TAGNAME = "section";
		// xml blob when doing a blank initial create
		private const string CONFIG_BLANK_TEMPLATE = "<?xml version=\"1.0\" encoding=\"utf-8\" ?> <sections/>";
		// config element with in a section used to store name/value pairs
		private const string CONFIG_ITEM_TAGNAME = "item";
		// attributes of the item nodes
		private const string ATTRIBUTE_ITEM_NAME = "name";
		private const string ATTRIBUTE_ITEM_VALUE = "value";

		// value to find the root node in the config xml blob
		private const string CONFIG_SECTION_ROOT_XPATH = "//sections";
		// xpath to find all the sections in the config xml blob
		private const string CONFIG_FIND_SECTIONS_XPATH = "/sections/*";
		/// <summary>
		/// The section name is placed inside double quotes unescaped, so a name containing a double
		/// quote yields an invalid XPath and SelectSingleNode throws.
		/// </summary>
		private const string CONFIG_FIND_SECTION_XPATH = "/sections/section [@name=\"{0}\"]";
		/// <summary>
		/// Both names are substituted the same way as in the section lookup, so neither may contain
		/// a double quote.
		/// </summary>
		private const string CONFIG_FIND_ITEM_XPATH = "/sections/section [@name=\"{0}\"]/item [@name=\"{1}\"]";
		// name of the config file last loaded
		private string _configFileName = string.Empty;
		// xml data from the configuration page
		private XmlDocument _configDataDoc = new XmlDocument { XmlResolver = null };

		// constructors for the object
		public AppSettingsParser()
		{
			// Starting from an empty sections root lets CreateSectionNode find its container on
			// the first SetStringValue call.
			LoadXml(CONFIG_BLANK_TEMPLATE);
		}

		public AppSettingsParser(string customDataXml)
		{
			// Null and empty strings both fall back to the blank template, because
			// XmlDocument.LoadXml throws on an empty string.
			if (IsStringSet(customDataXml))
				LoadXml(customDataXml);
			else
				// default to the blank template
				LoadXml(CONFIG_BLANK_TEMPLATE);
		}

		// generil xml loading from a string object.  This is used
		// at startup and to handle object null / add blank xml blob
		public void LoadXml(string customDataXml)
		{
			// load the xml string passed as the only param
			_configDataDoc.LoadXml(customDataXml);
		}

		// an overloaded load xml. this method can be passed an empty or a null
		// object.  in this instance it sets a blaknew null / blank xml template
		public void LoadXml(Object stringObject)
		{
			// A non-null object goes through ToString, so any object whose text is not well-formed
			// XML throws here.
			if (stringObject == null)
				LoadXml(CONFIG_BLANK_TEMPLATE);
			else
				_configDataDoc.LoadXml(stringObject.ToString());
		}

        // load an XmlDocument from a string
        public void LoadXml(string customDataXml, bool createIfEmpty)
        {
            // With createIfEmpty false, an empty or null string leaves the previously loaded
            // document untouched.
            if (IsStringSet(customDataXml))
                LoadXml(customDataXml);
            else
                if (createIfEmpty)
                    // default to the blank template
                    LoadXml(CONFIG_BLANK_TEMPLATE);
        }

        // load an xmlDocument from a file
        public void Load(string fileName)
        {
            if (!IsStringSet(fileName))
            {
                throw new ArgumentNullException("fileName", "filename argument is null or empty");
            }

            // A missing file is not an error; the blank template is loaded and the remembered file
            // name keeps its previous value.
            if (File.Exists(fileName))
            {
                _configDataDoc.Load(fileName);
                _configFileName = fileName;
            }
            else
                LoadXml(CONFIG_BLANK_TEMPLATE);
        }

        // save an XmlDocument to the most recent filename
        public void Save()
        {
            // Until Load has succeeded on an existing file, the remembered name is empty and
            // SaveAs throws ArgumentNullException.
            SaveAs(_configFileName);
        }

        // save an XmlDocument to the a specific filename
        public void SaveAs(string fileName)
        {
            if (!IsStringSet(fileName))
            {
                throw new ArgumentNullException("fileName", "filename argument is null or empty");
            }

            _configDataDoc.Save(fileName);
        }

        // a derived property that gets the xml contained within the
        // XmlDocument object
        public string Xml {
            get {
                // This throws NullReferenceException if the document has no root element, which
                // the loaders above prevent for normal input.
                return _configDataDoc.DocumentElement.OuterXml;
            }
        }

		// a method to set a xml where the section
		// name, item name and item value are passed in 
		// as strings
		public void SetStringValue( string sectionName, string itemName, string itemValue )
		{
			// an xml node holding a section to the xml blob
			XmlNode newSectionNode;
			// the new item to be placed in a section
			XmlNode newItemNode;

			// find the sections, create the section
			// if it does not exist already
			newSectionNode = FindSectionNode( sectionName );
			// Sections are created on demand, so setting a value never fails because its section
			// is missing.
			if ( newSectionNode == null )
				newSectionNode = CreateSectionNode( sectionName );

			// find the name value pair. if it exists 
			// delete it from the config document
			newItemNode = FindItemNode( sectionName, itemName );
			// Removing any existing item first keeps at most one item per name in a section, so a
			// later set replaces rather than duplicates.
			if ( newItemNode != null )
				DeleteNodeFromDocument( newItemNode );

			// create the name value node finally add it to the config dom
			newItemNode = CreateItemNode( itemName, itemValue );
			// The replacement item is appended at the end of the section, so rewriting a value
			// moves it after its siblings.
			newSectionNode.AppendChild( newItemNode );
		}

		// a method to see the value of a key/value pair.
		// the section name and item name are passed as strings and
        // the item value are passed back ot the calling method
		public string GetStringValue( string sectionName, string itemName) 
		{
			string retValue = string.Empty;
			XmlNode currentNode = FindItemNode( sectionName, itemName );
			if (currentNode == null)
				return retValue;


			// An item without a value attribute gives the empty string.
			if ((currentNode as XmlElement).HasAttribute(ATTRIBUTE_ITEM_VALUE))
				retValue = currentNode.Attributes[ATTRIBUTE_ITEM_VALUE].Value;
	
			return retValue;
		}

		// get a hashtable of one of the sections in the .
		// xml data.  the hashtable hold
        // the relevatn key/value pairs that are contained
        // in the section passed in as a string
		public Hashtable GetStringValues( string sectionName)
		{
			Hashtable properties = new Hashtable();
			XmlNode sectionNode = FindSectionNode(sectionName);
			
			// A missing section yields an empty table rather than null.
			if (sectionNode != null)
			{
							
				XmlNodeList xmlNodes = sectionNode.ChildNodes;
				if (xmlNodes.Count > 0)
				{	
					for (int i = 0; i < xmlNodes.Count; i++)
					{
						// Every child node must be an element with both name and value attributes;
						// a comment or text node has null Attributes and throws here.
						string name = xmlNodes[i].Attributes.GetNamedItem(ATTRIBUTE_ITEM_NAME).Value;
						string val = xmlNodes[i].Attributes.GetNamedItem(ATTRIBUTE_ITEM_VALUE).Value;
						// Indexer assignment means a repeated item name keeps the last value
						// rather than throwing.
						properties[name] = val;
					}
				}
			}
			
			return properties;
		}

		// return the sections currently held within the xm data
		// the array holds all the section names found within the
        // current xml
		public string[] GetSectionNames()
		{
			string [] retSections = new string[0];

			// find all the sections, an xml list
			XmlNodeList xmlNodes = _configDataDoc.DocumentElement.SelectNodes(CONFIG_FIND_SECTIONS_XPATH);
			// With no sections, the zero-length array created above is returned, never null.
			if (xmlNodes != null && xmlNodes.Count > 0 )
			{
				// create an array to hold the section names
				retSections = new string[xmlNodes.Count];
				for (int i = 0; i < xmlNodes.Count; i++)
				{
					// get the section name attribute from the node
					retSections[i] = xmlNodes[i].Attributes.GetNamedItem(ATTRIBUTE_ITEM_NAME).Value;
				}
			}
				
			// return the array to the calling method
			return retSections;
		}

		// private utility method to create a section node within
        // the xml blob
		private XmlNode CreateSectionNode(string newSectionName)
		{
			// create the basic empty node
			XmlNode sectionNode = _configDataDoc.CreateNode(XmlNodeType.Element, CONFIG_SECTION_TAGNAME, string.Empty);
			
			// crate the node attribute as a name/value pair
			XmlNode attributeNode = _configDataDoc.CreateNode(XmlNodeType.Attribute, ATTRIBUTE_ITEM_NAME, string.Empty);
			attributeNode.Value = newSectionName;
			// set the name value pair as an attribute
			sectionNode.Attributes.SetNamedItem(attributeNode);

			// append to the document as child node
			XmlNode sectionsNode = _configDataDoc.DocumentElement.SelectSingleNode(CONFIG_SECTION_ROOT_XPATH);
			// The root must be named "sections"; a loaded document with another root makes every
			// new section fail with this exception.
			if (sectionsNode == null)
				throw new XmlException(string.Format("container node {0} missing from loaded document", CONFIG_SECTION_TAGNAME)) ;

			sectionNode = sectionsNode.AppendChild(sectionNode);
			return sectionNode;
		}

		// utility mwethod to create a name/value pair node to store
		// passed into the App Settings xml blob
		private XmlNode CreateItemNode(string itemKey, string itemValue)
		{
			// create two nodes that consists of the node to
			// a name value pairing
			XmlNode newNode = _configDataDoc.CreateNode(XmlNodeType.Element, CONFIG_ITEM_TAGNAME, string.Empty);
			XmlNode nameNode = _configDataDoc.CreateNode(XmlNodeType.Attribute, ATTRIBUTE_ITEM_NAME, string.Empty);
			XmlNode valueNode = _configDataDoc.CreateNode(XmlNodeType.Attribute, ATTRIBUTE_ITEM_VALUE, string.Empty);
			
			// set the name and value of the name value pair
			nameNode.Value = itemKey;
			valueNode.Value = itemValue;

			// append +in the name value side nodes
			newNode.Attributes.SetNamedItem(nameNode);
			newNode.Attributes.SetNamedItem(valueNode);

			// return to the calling method
			return newNode;
		}

		// a utility method to find a spdecific node based on
		// the xml to find and the section name to find within
		private XmlNode FindSectionNode(string sectionName)
		{
			// create the XPath to locate the section node
			string xPath = String.Format(CONFIG_FIND_SECTION_XPATH, sectionName);
			// SelectSingleNode returns the first match only, so a duplicated section name hides
			// every copy after the first.
			XmlNode matchingNode = _configDataDoc.DocumentElement.SelectSingleNode(xPath);

			// well return null if the node does not exist
			if (matchingNode != null)
				return matchingNode;

			return null;
		}

		// find a name value pair node under a section node
		// return the node found as an xml object
		private XmlNode FindItemNode(string sectionName, string itemName)
		{
			string xPath = String.Format(CONFIG_FIND_ITEM_XPATH, sectionName, itemName);
			XmlNode matchingNode = _configDataDoc.DocumentElement.SelectSingleNode(xPath);
			return matchingNode;
		}

		// utility method to delete a node from the
		// current xml dataset
		private void DeleteNodeFromDocument(XmlNode deleteNode)
		{
			// get the parent node
			XmlNode parentNode = deleteNode.ParentNode;
			parentNode.RemoveChild(deleteNode);
		}


		// utility method to test of a string is set
		private bool IsStringSet(string searchString)
		{
			if ((searchString == null) || (String.Compare(searchString, string.Empty) == 0))
				return false;
			
			return true;
		}
	}
}
