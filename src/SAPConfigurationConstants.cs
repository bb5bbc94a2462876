/*
 * Holds constants shared by the SAP configuration code: BAPI parameter direction codes, XML
 * element and attribute names for the configuration document, type names, and XPath queries and
 * format templates over that document. It also holds keys for server settings. The class is sealed
 * with a private constructor, so it serves only as a container for constants.
 */
namespace Microsoft.MetadirectoryServices.ERP
{
    /// <summary>
    /// Summary description for SAPConfigurationConstants.
    /// </summary>
    internal sealed class SAPConfigurationConstants
    {
        //bapi function direction types
        public const string BAPI_PARAMETER_DIRECTION_IMPORT		= "I";
        public const string BAPI_PARAMETER_DIRECTION_TABLE		= "T";
        public const string BAPI_PARAMETER_DIRECTION_EXPORT		= "E";

        ///xml tags
        public const string FUNCTION_DEF_NAME       = "function";
        public const string FUNCTION_PARAM_NAME     = "funcParam";
        public const string CSOBJECT_TYPE			= "csObjectType";
        public const string SCHEMA_ATTRIBUTES		= "schemaAttributes";
        public const string SCHEMA_ATTRIBUTE		= "schemaAttribute";
        public const string OPERATIONS				= "operations";
        public const string OPERATION				= "operation";		
        public const string OPERATION_REF			= "operationRef";
        public const string FUNCTION_REF			= "functionRef";
        public const string PARAM					= "param";
        public const string ALIAS					= "alias";
        public const string VALUE					= "value";
        public const string ALIASREF				= "aliasRef";
        public const string PARAMPROPERTY			= "paramProperty";
        public const string FORMAT					= "format";
        /// <summary>
        /// Composite format for a structure-qualified field: string.Format(STRUCTURE_DOT_FIELD,
        /// "S", "F") gives "S.F".
        /// </summary>
        public const string STRUCTURE_DOT_FIELD		= "{0}.{1}";
        public const string CS_ATTR_NODES			= "csAttributes";
        public const string CS_ATTR_FROM_STRUCT		= "csAttributeFromStructure";
        public const string CS_ATTR_FROM_ALIAS		= "csAttributeFromAlias";
        public const string NAME					= "name";	
        public const string TYPE					= "type";
        public const string CHANGE					= "change";
        public const string CHANGETYPE				= "changetype";	
        public const string CHANGEREF				= "changeref";
        public const string CHANGEREF_FIELD			= "changereffield";
        public const string DIRECTION				= "direction";
        public const string LENGTH					= "length";
        public const string LENGTH2					= "length2";
        public const string OPTIONAL				= "optional";
        public const string OFFSET					= "Offset";
        public const string SUBTYPE					= "subtype";
        public const string STRUCTURE				= "structure";
        public const string FIELD					= "field";
        public const string MULTIVALUE				= "multivalue";
        /// <summary>
        /// TABLE and L_CASE_TABLE differ only in the case of the first letter, and XML names are
        /// case-sensitive, so the two are not interchangeable.
        /// </summary>
        public const string TABLE					= "Table";
        public const string L_CASE_TABLE			= "table";
        public const string FALSE					= "false";
        public const string TRUE					= "true";
        public const string LISTOF					= "listOf";

        public const string TABLE_COLLECTION_NAME = "item";

        //types
        public const string STRING	    = "string";
        public const string DECIMAL	    = "decimal";
        public const string INT		    = "int";
        public const string DOUBLE	    = "double";
        public const string BYTE        = "byte[]";
        public const string IN          = "in";
        public const string OUT         = "out";
        public const string INOUT       = "inout";

        //parameter review constants
        public const int TABLE_LENGTH         = 5;

        //default xml options

        public const string XML_VERSION			    = "1.0";
        /// <summary>
        /// XML_VERSION and XML_ENCODING match the declaration written into
        /// BLANK_CONFIGURATION_TEMPLATE.
        /// </summary>
        public const string XML_ENCODING			= "utf-8";
        /// <summary>
        /// This root name equals the empty config element of BLANK_CONFIGURATION_TEMPLATE and the
        /// first step of every XPath below, so renaming it means changing those strings too.
        /// </summary>
        public const string CONFIGURATION_ROOTNODE_NAME	= "config";
        public const string FUNCTION_ROOTNODE_NAME		= "functions";
        public const string STRUCTURE_ROOTNODE_NAME		= "structures";
        public const string OBJECTTYPE_ROOTNODE			= "csObjectTypes";
        public const string SERVER_INFO_ROOTNODE		= "serverInfo";
        public const string CODEPAGE_INFO_NODE          = "codePage";
        public const string DATEFORMAT_INFO_NODE        = "dateFormat";

        //custom blank configuration
        public const string BLANK_CONFIGURATION_TEMPLATE = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><config/>";


        //xml xpath statements
        public const string XPATH_CONFIGURATION_ROOTNODE	= "/config";
        //csobjecttypes
        public const string XPATH_CSOBJECTTYPE_ROOTNODE     = "/config/csObjectTypes";
        //serverinfo
        public const string XPATH_SERVERINFO_ROOTNODE       = "/config/serverInfo";
        //functions
        public const string XPATH_FUNCTION_ROOTNODE		    = "/config/functions";
        //structures
        public const string XPATH_STRUCTURE_ROOTNODE		= "/config/structures";

        public const string XPATH_CSOBJECTTYPE_FIND			= "/config/csObjectTypes/csObjectType [@name=\"{0}\"]";
        
        public const string XPATH_FUNCTION_FIND				= "/config/functions/function [@name=\"{0}\"]";
        public const string XPATH_STRUCTURE_FIND			= "/config/structures/structure [@name=\"{0}\"]";
        /// <summary>
        /// Takes no argument and selects every structure element that carries a changeref
        /// attribute, whatever its value.
        /// </summary>
        public const string XPATH_STRUCTURE_CHANGEREF_FIND	= "/config/structures/structure [@changeref]";
        /// <summary>
        /// Takes two placeholders, structure name then field name, quoted with single quotes unlike
        /// the find templates above.
        /// </summary>
        public const string XPATH_FIELD_FROM_STRUCTURE		= "/config/structures/structure [@name='{0}']/field[@name='{1}']";

        public const string SETTINGS_APPLICATION_SERVER = "APPLICATIONSERVER";
        public const string SETTINGS_SYSTEM_ID          = "SYSTEMID";
        public const string SETTINGS_SYSTEM_RELEASE     = "SYSTEMRELEASE";
        public const string SETTINGS_KERNEL_RELEASE     = "KERNELRELEASE";
        public const string SETTINGS_OWN_CODEPAGE       = "OWNCODEPAGE";
        public const string SETTINGS_CODEPAGE_ENCODING  = "CODEPAGEENCODING";
        public const string SETTINGS_CODEPAGE_ENCODING_NAME = "CODEPAGEENCODING_NAME";
        public const string SETTINGS_PARTNER_CODEPAGE   = "PARTNERCODEPAGE";

        #region error messages
        /// <summary>
        /// Same text as the literal used inline by SAPBapiDiscoveryAgent's argument checks; {0}
        /// receives the parameter name.
        /// </summary>
        public const string MESSAGE_ARGUMENT_NULL = "Argument '{0}' is empty or not set";
        #endregion

        /// <summary>
        /// Blocks instantiation; the constants are reached through the type name.
        /// </summary>
        private SAPConfigurationConstants() {}
    }
}
