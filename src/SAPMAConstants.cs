/*
 * Holds the constants shared by the SAP agent code: configuration keys, String.Format templates
 * whose {0}, {1} and later placeholders are filled by callers, SQL command pieces for the
 * temporary import database, and the names and positions of that database's import columns.
 * SAPMAUtils, for example, builds the temporary database name from MDB_EXTENSION and the import
 * table from ANCHOR, ATTRIBUTE and ATTRIBUTE_VALUE, and strips structure suffixes using TABLE and
 * TABLE_LENGTH.
 */
using System;
namespace Microsoft.MetadirectoryServices.ERP
{
    internal sealed class SAPMAConstants
    {
        public const string SAP_SYSTEM_NUMBER = "SystemNum";
        public const string SAP_CLIENT = "Client";

        /// <summary>
        /// The {0} is filled with a name to form a composite key ending in ".anchor"; OLDPASSWORD
        /// and NEWPASSWORD build keys the same way.
        /// </summary>
        public const string ANCHOR_EXTENSION			= "{0}.anchor";
        public const string OLDPASSWORD                 = "{0}.oldPassword";
        public const string NEWPASSWORD                 = "{0}.newPassword";
        /// <summary>
        /// Keys starting with "ma." are single fixed names, not templates, so they take no
        /// String.Format argument.
        /// </summary>
        public const string CONFIG_OPERATION_LASTRUNDATE= "ma.lastrundate";

        public const string CURRENT_RUNTIME_DATE        = "ma.currentRuntimeDate";
        public const string CURRENT_RUNTIME_DATETIME    = "ma.currentRuntimeDateTime";

        public const string RUNTIME_GEN_PASSWORD        = "ma.runtimeGeneratedPassword";

        /// <summary>
        /// A .NET custom date pattern with a four-digit year, two-digit month and two-digit day and
        /// no separators, so a formatted date is always eight characters long.
        /// </summary>
        public const string DEFAULT_SAP_DATE_FORMAT     = "yyyyMMdd";
        public const string DEFAULT_SAP_DATETIME_FORMAT = "yyyyMMdd";
        public const string WILDCARD                    = "*";
        /// <summary>
        /// Each character is a separate delimiter: '=', a backslash (written as two in the literal
        /// because of C# escaping) and '/'.
        /// </summary>
        public const string SERVER_NAME_DELIMITIERS     = "=\\/";

        public const string ERROR_TYPE                  = "E";
        /// <summary>
        /// The base name that SharedResourceManager passes to its inner ResourceManager; it must
        /// match the embedded resource name in the assembly, or string lookups fail.
        /// </summary>
        public const string CONSTANT_RESOURCE_NAME      = "Microsoft.MetadirectoryServices.ERP.SAPMAConstants";
        /// <summary>
        /// {0} takes the name of the argument or parameter that was not set.
        /// </summary>
        public const string MSG_ARGUMENT_PARAMETER_NOT_SET = "Argument or parameter '{0}' is not set.";


        // Database
        public const string DB_CATALOG_CONNECTION       = "{0} Jet OLEDB:Engine Type=5";
        /// <summary>
        /// {0} is the provider name, such as DB_PROVIDER, and {1} is the data source path.
        /// </summary>
        public const string DB_OPEN_DB_CONN             = "Provider={0};Data Source={1};";

        public const string DB_PROVIDER                 = "Microsoft.Jet.OLEDB.4.0";
        public const string DB_TEXT_DRIVERS             = "Driver={Microsoft Text Driver (*.txt; *.csv)}";
        public const string DATABASE_CONNECTION         = "{0}; DBQ={1}";
        /// <summary>
        /// {0} is the table name and {1} the column definitions, for example "Anchor char(30),
        /// Attribute char(30)".
        /// </summary>
        public const string SQL_CREATE_TABLE_CMD        = "create table {0}({1})";
        /// <summary>
        /// {0} is the index name, {1} the table and {2} the column list; the unique variant below
        /// has the same placeholders.
        /// </summary>
        public const string SQL_CREATE_COLUMN_INDEX     = "create index {0} on {1}({2})";
        public const string SQL_CREATE_UNIQUE_INDEX     = "create unique index {0} on {1}({2})";
        public const string SQL_INSERT_ROW_PER_COL_CMD  = "insert into {0}({1}) values({2})";
        public const string SQL_DROP_TABLE_CMD          = "drop table {0}";
        public const string SQL_INSERT_ROW_CMD          = "insert into {0} values({1})";
        /// <summary>
        /// These pieces are joined by concatenation: "select distinct " + "{0} from {1} " + "where
        /// {0}". Their trailing spaces keep the words apart without extra separators.
        /// </summary>
        public const string SQL_DISTINCT_SELECT_CMD     = "select distinct ";
        public const string SQL_COLUMN_FROM_TABLE       = "{0} from {1} ";
        public const string SQL_SELECT_CMD              = "select ";
        public const string SQL_WHERE                   = "where {0}";
        /// <summary>
        /// The leading comma lets each further column definition be appended after the first one.
        /// </summary>
        public const string SQL_FIELD_CHAR              = ", {0} char(50)";
        public const string SQL_WILD_CARD               = "*";
        public const string IMPORT_TABLE_NAME           = "SAPMAImportTable";

        public const string ANCHOR                      = "Anchor";
        public const string ATTRIBUTE                   = "Attribute";
        public const string ATTRIBUTE_VALUE             = "AttributeValue";
        /// <summary>
        /// The first three placeholders take column names and the last three take the values in the
        /// same order, giving for example Anchor='a' and Attribute='b' and AttributeValue='c'. A
        /// quote inside a value has to be doubled (see DOUBLE_SINGLE_QUOTE).
        /// </summary>
        public const string QUERY_ALL_COLUMN            = "{0}='{3}' and {1}='{4}' and {2}='{5}'";
        public const string AVP_IMPORT_FORMAT           = "{0}: {1}";

        /// <summary>
        /// Appends one more column name or quoted value to a list that already has its first
        /// element.
        /// </summary>
        public const string APPEND_COLUMN               = ", {0}";
        public const string APPEND_ROW_VALUE            = ", '{0}'";
        public const string SINGLE_QUOTE                = "'{0}'";
        public const string SINGLEQUOTE                 = "'";
        /// <summary>
        /// Two single quotes are SQL's escape for one quote inside a quoted literal.
        /// </summary>
        public const string DOUBLE_SINGLE_QUOTE         = "''";
        /// <summary>
        /// ExtractDBPathAndDBName fills {0} with the input file's name without its extension, so
        /// "users.csv" becomes "temp_users.mdb".
        /// </summary>
        public const string MDB_EXTENSION               = "temp_{0}.mdb";
        public const string TABLE                       = "Table";
        /// <summary>
        /// {0} takes a singular name, so "User" gives "ImportedUsers".
        /// </summary>
        public const string TEMP_IMPORT_TABLE           = "Imported{0}s";
        public const string WHERE_CLAUSE                = "{0}='{1}'";
        public const string TIMEZONE_KEY                = "timezone";
        public const string DAY_LIGHT_SAVING            = "dayLightSaving";
        public const string CODE_PAGE_KEY               = "codePage";
        public const string DATE_FORMAT_KEY             = "dateFormat";
        public const string DATETIME_FORMAT_KEY         = "dateTimeFormat";
        public const string PASSWORD_POLICY_KEY         = "passwordPolicy";
        public const string FORMAT_KEY                  = "format";
        public const string PASS_MIN_LGTH               = "minLength";
        public const string PASS_MAX_LGTH               = "maxLength";
        public const string ALPHA_NUMERIC_POLICY        = "isAlphaNumeric";
        public const string NUMERIC_POLICY              = "isNumeric";
        public const string ALPHA_POLICY                = "isAlpha";
        public const string ALPHANUMERIC                = "alphanumeric";
        public const string ALPHA                       = "alpha";
        public const string NUMERIC                     = "numeric";
        public const string TRUE_STRING                 = "true";
        public const string NAME                        = "name";
        public const string VALUE                       = "value";
        /// <summary>
        /// Equals the length of TABLE ("Table"); GetTrueStructureName removes this many trailing
        /// characters from a structure name.
        /// </summary>
        public const int    TABLE_LENGTH                = 5;
        /// <summary>
        /// These indexes match the column order that CreateImportTable uses: Anchor, then
        /// Attribute, then AttributeValue.
        /// </summary>
        public const int    ANCHOR_COLUMN               = 0;
        public const int    ATTRIBUTE_COLUMN            = 1;
        public const int    ATTRIBUTE_VALUE_COLUMN      = 2;
        public const int    COLUMN_ZERO                 = 0;
        public const int    COLUMN_ONE                  = 1;
        public const int    COLUMN_TWO                  = 2;

        // MA Constants
        public const string CONFIG_OPERATION_ADD        = "add";
        /// <summary>
        /// An update operation is identified by the text "replace", not "update".
        /// </summary>
        public const string CONFIG_OPERATION_UPDATE     = "replace";
        public const string CONFIG_OPERATION_DELETE     = "delete";
        public const string CONFIG_FULL_IMPORT          = "full";
        public const string CONFIG_DELTA_IMPORT         = "delta";
        public const string IMPORT_LAST_RUN_DATE        = "import-lastRunDate";

        public const string CHANGE_PASSWORD_OPERATION   = "changepassword";
        public const string SET_PASSWORD_OPERATIONS     = "setpassword";

        public const string CONFIG_OBJECTTYPE           = "objecttype";
        public const string SUBTYPE                     = "SUBTYPE";

        public const string CHARSET_RESOURCE_NAME       = "Microsoft.MetadirectoryServices.ERP.CharacterSet";

        public const string CHAR_SET_NAME               = "characterSet";
        public const string DEPTH_COUNT_NAME            = "iterationDepthCount";
        /// <summary>
        /// A single backslash; the literal doubles it only because of C# escaping.
        /// </summary>
        public const string ESCAPE_CHARACTER            = "\\";
        public const string INCLUDE                     = "include";
        public const string EXCLUDE                     = "exclude";


        /// <summary>
        /// The constructor is private, so the class is never instantiated and serves only as a
        /// holder of const members.
        /// </summary>
        private SAPMAConstants()
        {
        }

    }
}
