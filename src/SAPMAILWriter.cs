/*
 * Builds a saveable dynamic assembly with one proxy class that derives from SAPClient, then adds
 * to the same module one method per SAP function and one type per structure or table. Functions go
 * through SAPFunctionILGenerator and structures through SAPStructureILGenerator, and all types
 * share the namespace from GetDefaultNameSpace. Function parameter types are looked up in the
 * module by that namespace plus the structure name, so structures and tables should be added
 * before the functions that use them. UnicodeDatasource should be set before any Add call, and
 * Save comes last.
 */
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using SAP.Connector; //Connector.dll
using System.Xml.Serialization;

namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// This class generates assemblies containing SAP R/3 functions data structures 
	/// required to communicate with SAP R/3 servers using RFC protocol.
	/// </summary>
	internal sealed class SAPMAILWriter : IERPMetadataWriter
	{
		/// <summary>
		/// RunAndSave lets the generated types be used in this process and also written to disk by
		/// Save.
		/// </summary>
		private AssemblyBuilder _bapiProxyAssembly;
		private ModuleBuilder _bapiProxyModule;
		/// <summary>
		/// Holds every generated function method, and is only completed by the CreateType call in
		/// Save.
		/// </summary>
		private TypeBuilder _bapiProxyClass;
		/// <summary>
		/// Read at each AddFunction and AddStructure call, so a later change does not affect types
		/// already emitted.
		/// </summary>
		private bool _unicode;

		private SharedResourceManager _sharedResources = SharedResourceManager.GetInstance();
        
        #region Public methods

        #region constructors
        /// <summary>
        /// Hidden so a writer always starts with a named assembly and proxy class.
        /// </summary>
        private SAPMAILWriter() { }

        public SAPMAILWriter(string assemblyName, string className)
        {
            //verify the arguments
            if (!ConfigToolUtils.IsStringSet(assemblyName))
            {
                throw new ArgumentException(string.Format("Argument '{0}' is empty or not set", "assemblyName"));
            }
            if (!ConfigToolUtils.IsStringSet(className))
            {
                throw new ArgumentException(string.Format("Argument '{0}' is empty or not set", "className"));
            }

            //creates Assebmly and model for the requested class name
            assemblyName = System.IO.Path.GetFileNameWithoutExtension(assemblyName);
            // The directory and extension are stripped first, so "out/Proxy.dll" gives module name
            // "Proxy" and module file "Proxy.dll".
            string strMName = assemblyName;
            string strFSpec = strMName + ".dll";

            AssemblyName proxyAssemblyName = new AssemblyName();
            proxyAssemblyName.Name = assemblyName;
            AppDomain thisDomain = System.Threading.Thread.GetDomain();
            this._bapiProxyAssembly = thisDomain.DefineDynamicAssembly(proxyAssemblyName, AssemblyBuilderAccess.RunAndSave);
            this._bapiProxyModule = this._bapiProxyAssembly.DefineDynamicModule(strMName, strFSpec);

            // The proxy class exists from construction on, so AddFunction can target it straight
            // away.
            this._bapiProxyClass = SAPFunctionILGenerator.CreateProxyClassType(this._bapiProxyModule, className, this.GetDefaultNameSpace());
        }
        #endregion

        public bool UnicodeDatasource
        {
            get
            {
                return this._unicode;
            }
            set
            {
                this._unicode = value;
            }
        }

        /// <summary>
        /// Adds an array of function definitions to the assembly to be generated
        /// </summary>
        /// <param name="functionInfoList"></param>
        public void AddFunctions(ERPFunctionMetadata[] functionInfoList)
        {
            // A null array throws, but null entries inside it are skipped below.
            if (functionInfoList == null)
            {
                throw new ArgumentException(string.Format("Argument '{0}' is empty or not set", "functionInfoList"));
            }

            foreach (ERPFunctionMetadata function in functionInfoList)
            {
                if (function != null)
                {
                    AddFunction(function);
                }
            }
        }

        /// <summary>
        /// Adds a function data definition to the assmbly to be generated
        ///</summary>
        /// <param name="function"></param>
        public void AddFunction(ERPFunctionMetadata function)
        {
            if (function == null)
            {
                throw new ArgumentException(string.Format("Argument '{0}' is empty or not set", "functionInfoList"));
            }

            // Must match the namespace used for structures, because parameter types are resolved
            // by namespace plus structure name.
            string targetNamespace = this.GetDefaultNameSpace();

            SAPFunctionILGenerator.CreateMethod(this._bapiProxyModule, this._bapiProxyClass, function, targetNamespace, this._unicode);
        }

        /// <summary>
        /// Adds an array of structures to the assembly.
        /// </summary>
        /// <param name="structureInfoList"></param>
        public void AddStructures(ERPStructureMetadata[] structureInfoList)
        {
            if (structureInfoList == null)
            {
                throw new ArgumentException(string.Format("Argument '{0}' is empty or not set", "structureInfoList"));
            }

            //starting from the sub-structures to the main structures.
            foreach (ERPStructureMetadata structure in structureInfoList)
            {
                // The first pass adds only plain structures, so each one is in the module before
                // any table is built in the second pass.
                if ((structure != null) && structure.ERPType == ERPMetadataStructureType.Structure)
                {
                    AddStructure(structure);
                }
            }
            //table structure should be added last.
            foreach (ERPStructureMetadata structure in structureInfoList)
            {
                // The second pass adds tables, after every plain structure from the list is
                // defined.
                if ((structure != null) && structure.ERPType == ERPMetadataStructureType.Table)
                {
                    AddStructure(structure);
                }
            }
        }

        /// <summary>
        /// Adds a structure data structure to the assembly
        /// </summary>
        /// <param name="structure"></param>
        public void AddStructure(ERPStructureMetadata structure)
        {
            if (structure == null)
            {
                throw new ArgumentException(string.Format("Argument '{0}' is empty or not set", "structureInfoList"));
            }
            // A structure whose ERPType is neither Structure nor Table is ignored without an
            // error.
            if (structure.ERPType == ERPMetadataStructureType.Structure)
            {
                SAPStructureILGenerator.CreateStructure(
                    this._bapiProxyModule,
                    structure,
                    this.GetDefaultNameSpace(),
					this._unicode);
            }
            else if (structure.ERPType == ERPMetadataStructureType.Table)
            {
                SAPStructureILGenerator.CreateTable(
                    this._bapiProxyModule,
                    structure,
                    this.GetDefaultNameSpace());
            }
        }

        /// <summary>
        /// Saves the file (including metadata)
        /// </summary>
        /// <param name="Filename">Filename to be used</param>
        public void Save(string Filename)
        {
            if (!ConfigToolUtils.IsStringSet(Filename))
            {
                throw new ArgumentException(string.Format("Argument '{0}' is empty or not set", "Filename"));
            }

            // The proxy class is completed before the assembly is written, and no more methods can
            // be added to it afterwards.
            _bapiProxyClass.CreateType();
            _bapiProxyAssembly.Save(Filename);
        }
        #endregion //Public methods

        #region Private methods

        private string GetDefaultNameSpace()
        {
            // This is the writer's own namespace, so the generated types are named like
            // "Microsoft.MetadirectoryServices.ERP.<name>".
            return this.GetType().Namespace;
        }

        #endregion //Private methods
    }
}
