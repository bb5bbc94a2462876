using System;
using System.Collections;
using System.Xml;

namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// Reads the agent configuration file (tags and XPaths of SAPConfigurationConstants): server
	/// information, object types with their schema attributes and operations, and the function
	/// and structure definitions the operations call.
	/// </summary>
	public class SAPConfigurationParser
	{
		// Attributes that the vocabulary of SAPConfigurationConstants has no constant for.
		private const string ANCHOR = "anchor";
		private const string IS_PRESENT = "isPresent";
		private const string IS_CHANGED = "isChanged";
		private const string PAGINATE_SEARCH = "paginateSearch";

		private XmlDocument _configDoc = new XmlDocument();
		private ServerInfo _serverInfo;
		private CSObjectTypes _objectTypes = new CSObjectTypes();

		/// <summary>
		/// Loads the configuration file and reads its server information and object types.
		/// </summary>
		/// <param name="configFilePath">Path of the agent configuration XML file.</param>
		public SAPConfigurationParser(string configFilePath)
		{
			_configDoc.XmlResolver = null;
			_configDoc.Load(configFilePath);

			XmlNode serverInfoNode = _configDoc.SelectSingleNode(SAPConfigurationConstants.XPATH_SERVERINFO_ROOTNODE);
			if (serverInfoNode != null)
			{
				_serverInfo = ReadServerInfo(serverInfoNode);
			}

			XmlNodeList objectTypeNodes = _configDoc.SelectNodes(SAPConfigurationConstants.XPATH_CSOBJECTTYPE_ROOTNODE + "/" + SAPConfigurationConstants.CSOBJECT_TYPE);
			foreach (XmlElement objectTypeNode in objectTypeNodes)
			{
				CSObjectType objectType = ReadObjectType(objectTypeNode);
				_objectTypes.Add(objectType.Name, objectType);
			}
		}

		/// <summary>
		/// Server information, or null when the file has no serverInfo section.
		/// </summary>
		public ServerInfo ServerInformation
		{
			get
			{
				return _serverInfo;
			}
		}

		public CSObjectTypes ObjectTypes
		{
			get
			{
				return _objectTypes;
			}
		}

		/// <summary>
		/// Returns the definition of the named function, or null when it is not configured.
		/// </summary>
		public FunctionDef GetFunctionDef(string functionName)
		{
			XmlElement functionNode = _configDoc.SelectSingleNode(string.Format(SAPConfigurationConstants.XPATH_FUNCTION_FIND, functionName)) as XmlElement;
			if (functionNode == null)
			{
				return null;
			}

			FunctionDef functionDef = new FunctionDef(functionNode.GetAttribute(SAPConfigurationConstants.NAME));
			foreach (XmlElement paramNode in functionNode.SelectNodes(SAPConfigurationConstants.FUNCTION_PARAM_NAME))
			{
				FunctionParamDef paramDef = new FunctionParamDef(paramNode.GetAttribute(SAPConfigurationConstants.NAME), paramNode.GetAttribute(SAPConfigurationConstants.STRUCTURE));
				paramDef.IsPaginateSearch = IsTrue(paramNode.GetAttribute(PAGINATE_SEARCH));
				functionDef.Parameters.Add(paramDef);
			}

			return functionDef;
		}

		/// <summary>
		/// Returns the definition of the named structure or table type, or null when it is not
		/// configured.
		/// </summary>
		public StructureDef GetStructureDef(string structureName)
		{
			XmlElement structureNode = _configDoc.SelectSingleNode(string.Format(SAPConfigurationConstants.XPATH_STRUCTURE_FIND, structureName)) as XmlElement;
			if (structureNode == null)
			{
				return null;
			}

			return ReadStructureDef(structureNode);
		}

		/// <summary>
		/// Returns every configured structure and table type, in document order.
		/// </summary>
		public StructureDefs GetAllStructureDefs()
		{
			StructureDefs structureDefs = new StructureDefs();
			foreach (XmlElement structureNode in _configDoc.SelectNodes(SAPConfigurationConstants.XPATH_STRUCTURE_ROOTNODE + "/" + SAPConfigurationConstants.STRUCTURE))
			{
				structureDefs.Add(ReadStructureDef(structureNode));
			}

			return structureDefs;
		}

		private static StructureDef ReadStructureDef(XmlElement structureNode)
		{
			StructureDef structureDef = new StructureDef(structureNode.GetAttribute(SAPConfigurationConstants.NAME));
			foreach (XmlElement fieldNode in structureNode.SelectNodes(SAPConfigurationConstants.FIELD))
			{
				structureDef.Fields.Add(new FieldDef(fieldNode.GetAttribute(SAPConfigurationConstants.NAME), fieldNode.GetAttribute(SAPConfigurationConstants.LISTOF)));
			}

			return structureDef;
		}

		/// <summary>
		/// Each child element becomes an element keyed by its tag name, holding its attributes.
		/// </summary>
		private static ServerInfo ReadServerInfo(XmlNode serverInfoNode)
		{
			ServerInfo serverInfo = new ServerInfo();
			foreach (XmlNode elementNode in serverInfoNode.ChildNodes)
			{
				if (elementNode.NodeType != XmlNodeType.Element)
				{
					continue;
				}

				ServerInfoElement element = new ServerInfoElement();
				foreach (XmlAttribute attribute in elementNode.Attributes)
				{
					element[attribute.Name] = attribute.Value;
				}

				serverInfo.ServerInfoElements[elementNode.Name] = element;
			}

			return serverInfo;
		}

		private static CSObjectType ReadObjectType(XmlElement objectTypeNode)
		{
			CSObjectType objectType = new CSObjectType(objectTypeNode.GetAttribute(SAPConfigurationConstants.NAME), objectTypeNode.GetAttribute(ANCHOR));

			foreach (XmlElement attributeNode in objectTypeNode.SelectNodes(SAPConfigurationConstants.SCHEMA_ATTRIBUTES + "/" + SAPConfigurationConstants.SCHEMA_ATTRIBUTE))
			{
				objectType.SchemaAttributes.Add(attributeNode.GetAttribute(SAPConfigurationConstants.NAME), new SchemaAttribute(IsTrue(attributeNode.GetAttribute(SAPConfigurationConstants.MULTIVALUE))));
			}

			foreach (XmlElement operationNode in objectTypeNode.SelectNodes(SAPConfigurationConstants.OPERATIONS + "/" + SAPConfigurationConstants.OPERATION))
			{
				objectType.Operations.Add(operationNode.GetAttribute(SAPConfigurationConstants.NAME), ReadOperation(operationNode));
			}

			return objectType;
		}

		/// <summary>
		/// Steps are kept in document order: a functionRef becomes a FunctionRef, an operationRef
		/// the name of the operation it runs.
		/// </summary>
		private static Operation ReadOperation(XmlElement operationNode)
		{
			Operation operation = new Operation();
			foreach (XmlNode stepNode in operationNode.ChildNodes)
			{
				if (stepNode.Name == SAPConfigurationConstants.FUNCTION_REF)
				{
					operation.ExecutionSteps.Add(ReadFunctionRef((XmlElement)stepNode));
				}
				else if (stepNode.Name == SAPConfigurationConstants.OPERATION_REF)
				{
					operation.ExecutionSteps.Add(((XmlElement)stepNode).GetAttribute(SAPConfigurationConstants.NAME));
				}
			}

			foreach (XmlElement mappingNode in operationNode.SelectNodes(SAPConfigurationConstants.CS_ATTR_NODES + "/*"))
			{
				bool isStructureType = (mappingNode.Name == SAPConfigurationConstants.CS_ATTR_FROM_STRUCT);
				operation.CSAttributes.Add(new CSAttribute(
					mappingNode.GetAttribute(SAPConfigurationConstants.NAME),
					mappingNode.GetAttribute(SAPConfigurationConstants.ALIAS),
					mappingNode.GetAttribute(SAPConfigurationConstants.STRUCTURE),
					mappingNode.GetAttribute(SAPConfigurationConstants.FIELD),
					mappingNode.GetAttribute(SAPConfigurationConstants.SUBTYPE),
					isStructureType));
			}

			return operation;
		}

		/// <summary>
		/// A param reads an alias when it has aliasRef, and otherwise names in alias the alias
		/// that receives the parameter's value after the call.
		/// </summary>
		private static FunctionRef ReadFunctionRef(XmlElement functionRefNode)
		{
			FunctionRef functionRef = new FunctionRef(
				functionRefNode.GetAttribute(SAPConfigurationConstants.NAME),
				functionRefNode.GetAttribute(IS_PRESENT),
				functionRefNode.GetAttribute(IS_CHANGED));

			foreach (XmlElement paramNode in functionRefNode.SelectNodes(SAPConfigurationConstants.PARAM))
			{
				bool isRef = paramNode.HasAttribute(SAPConfigurationConstants.ALIASREF);
				Param param = new Param(
					paramNode.GetAttribute(SAPConfigurationConstants.NAME),
					paramNode.GetAttribute(SAPConfigurationConstants.VALUE),
					isRef ? paramNode.GetAttribute(SAPConfigurationConstants.ALIASREF) : paramNode.GetAttribute(SAPConfigurationConstants.ALIAS),
					isRef);

				foreach (XmlElement propertyNode in paramNode.SelectNodes(SAPConfigurationConstants.PARAMPROPERTY))
				{
					bool isPropertyRef = propertyNode.HasAttribute(SAPConfigurationConstants.ALIASREF);
					param.ParamProperties.Add(new ParamProperty(
						propertyNode.GetAttribute(SAPConfigurationConstants.STRUCTURE),
						propertyNode.GetAttribute(SAPConfigurationConstants.FIELD),
						propertyNode.GetAttribute(SAPConfigurationConstants.VALUE),
						isPropertyRef ? propertyNode.GetAttribute(SAPConfigurationConstants.ALIASREF) : propertyNode.GetAttribute(SAPConfigurationConstants.ALIAS),
						isPropertyRef));
				}

				functionRef.ParamAssignments.Add(param.Name, param);
			}

			return functionRef;
		}

		private static bool IsTrue(string text)
		{
			return (string.Compare(text, SAPConfigurationConstants.TRUE, true) == 0);
		}
	}
}
