using System;
using System.Collections;
using System.Reflection;
using System.Reflection.Emit;
using SAP.Connector; //Connector.dll

namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// This class create IL to the SAP function, using SAP.Connector 
	/// </summary>
	internal sealed class SAPFunctionILGenerator
	{
        #region private const
        const string MESSAGE_REFERENCED_TYPE_NOT_EXISTS = "Referenced type '{0}' does not exists";

		#endregion 

		#region private vars

		private static SharedResourceManager _sharedResources = SharedResourceManager.GetInstance();

		#endregion 

		#region public functions
        #region private ctor

        private SAPFunctionILGenerator() {}

        #endregion

        /// <summary>
        /// Defines the proxy type as a subclass of SAPClient, named
        /// "&lt;namespace&gt;.&lt;className&gt;", and gives it its two constructors. The type is
        /// only finished when the writer calls CreateType before saving.
        /// </summary>
        public static TypeBuilder CreateProxyClassType(ModuleBuilder targetModule, string className, string classNameSpace)
        {
            TypeBuilder proxyType = targetModule.DefineType(
                string.Format("{0}.{1}", classNameSpace, className),
                TypeAttributes.Public | TypeAttributes.Serializable | TypeAttributes.BeforeFieldInit, typeof(SAPClient));
            CreateConstructor(proxyType);
            return proxyType;
        }

        /// <summary>
        /// Emits one public method named after the remote function, with one parameter per function
        /// parameter, in metadata order. The parameter types come from GetTypeFromRfcType, so the
        /// structure and table types they name must already exist in targetModule, or a type will
        /// be null.
        /// </summary>
        public static void CreateMethod(ModuleBuilder targetModule, TypeBuilder proxyClass, ERPFunctionMetadata functionInfo , string targetNameSpace, bool isUnicode)
        {
            Type[] parameterTypes = new Type[functionInfo.Parameters.Count];
            for (int i=0; i<functionInfo.Parameters.Count; i++)
            {
                RfcParameterAttribute rfcParameter = SAPMetadataConversion.ConvertERPParameterAttributesToRFC(functionInfo.Parameters[i]);
                parameterTypes[i] = GetTypeFromRfcType(targetModule, rfcParameter.RfcType, rfcParameter.Direction, rfcParameter.Structure, targetNameSpace);
            }
            
			//Define method, with parameter as defined by the template: e.g.: Sapfunction(ref SomeStruct[] ref returnTable) 
            MethodBuilder methodBuilder = proxyClass.DefineMethod(
                functionInfo.Name,
                MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot,
                typeof(void), 
                parameterTypes);
			// Adds the atributes of the SAPFunction call
            SetCustomAttributes(methodBuilder, functionInfo);
            
			//Create method Body: simple IL to call RFCInovke wiht all parameters.
			CreateMethodBody(targetModule, methodBuilder, functionInfo, targetNameSpace);
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Create standad contructor
        /// </summary>
        private static void CreateConstructor(TypeBuilder proxyClass)
        {
            ConstructorBuilder constructorBuilder = proxyClass.DefineConstructor(
                MethodAttributes.Family | MethodAttributes.HideBySig ,
                CallingConventions.Standard,
                Type.EmptyTypes);
            ILGenerator iLGenerator = constructorBuilder.GetILGenerator();
            iLGenerator.Emit(OpCodes.Ldarg_0);

			
            iLGenerator.Emit(OpCodes.Call, typeof(SAPClient).GetConstructor(Type.EmptyTypes ));
            iLGenerator.Emit(OpCodes.Ret);

            constructorBuilder = proxyClass.DefineConstructor(
                MethodAttributes.Public | MethodAttributes.Family | MethodAttributes.HideBySig,
                CallingConventions.Standard, 
                new Type[] { typeof(string)});
            iLGenerator = constructorBuilder.GetILGenerator();
            iLGenerator.Emit(OpCodes.Ldarg_0);
            iLGenerator.Emit(OpCodes.Ldarg_1);

			
            iLGenerator.Emit(OpCodes.Call, typeof(SAPClient).GetConstructor(new Type[] { typeof(string) }));
            iLGenerator.Emit(OpCodes.Ret);
        }

    	/// <summary>
    	/// The generated method carries RfcMethodAttribute(AbapName = function name), and each
    	/// parameter carries an RfcParameterAttribute. Both are built through the no-argument
    	/// constructor plus named property setters.
    	/// </summary>
    	private static void SetCustomAttributes(MethodBuilder methodBuilder, ERPFunctionMetadata functionInfo)
        {
			// define a custom attribute for the class that represents the function
			// This attribute is required for the rfc invocation
			// Define custom attributes
			// the following will create the following 
			// [RfcMethodAttribute(AbapName = "SOMEFUNCTION")]
            PropertyInfo[] methodProperties = new PropertyInfo[] { typeof(RfcMethodAttribute).GetProperty("AbapName") };
            object[] propertyValues = new object[] { functionInfo.Name };
            CustomAttributeBuilder customAttributeBuilder = new CustomAttributeBuilder(
                typeof(RfcMethodAttribute).GetConstructor(Type.EmptyTypes), 
                new object[] { }, 
                methodProperties, 
                propertyValues);

            //Add the attribute to the method
            methodBuilder.SetCustomAttribute(customAttributeBuilder);

            // Add parameter attributes
            for (int i = 0; i < functionInfo.Parameters.Count; i++)
            {
                RfcParameterAttribute rfcParameter = SAPMetadataConversion.ConvertERPParameterAttributesToRFC(functionInfo.Parameters[i]);
                ParameterAttributes paramAttribute;
                
                // Only pure OUT parameters get the out flag. INOUT parameters stay by-reference
                // without it, so callers pass them with ref.
                if (rfcParameter.Direction == RFCINOUT.OUT) 
				{
                    paramAttribute = ParameterAttributes.Out;
                }
                else
                {
                    paramAttribute = ParameterAttributes.None;
                }

                // Parameter positions start at 1 because position 0 is the return value.
                ParameterBuilder parameterBuilder = methodBuilder.DefineParameter(i + 1, paramAttribute, rfcParameter.AbapName);
                ArrayList propertiesList = new ArrayList(); ;
                ArrayList valuesList = new ArrayList(); ;

                // Add properties
                propertiesList.Add(typeof(RfcParameterAttribute).GetProperty("AbapName"));
                valuesList.Add(rfcParameter.AbapName);
                propertiesList.Add(typeof(RfcParameterAttribute).GetProperty("RfcType"));
                valuesList.Add(rfcParameter.RfcType);
                propertiesList.Add(typeof(RfcParameterAttribute).GetProperty("Optional"));
                valuesList.Add(rfcParameter.Optional);
                propertiesList.Add(typeof(RfcParameterAttribute).GetProperty("Direction"));
                valuesList.Add(rfcParameter.Direction);

                // Length, Length2 and Decimals are written only for scalar types. Tables and
                // structures carry their shape in the generated type instead.
                if ((rfcParameter.RfcType != RFCTYPE.RFCTYPE_ITAB) && (rfcParameter.RfcType != RFCTYPE.RFCTYPE_STRUCTURE))
                {
                    propertiesList.Add(typeof(RfcParameterAttribute).GetProperty("Length"));
                    valuesList.Add(rfcParameter.Length);
                    propertiesList.Add(typeof(RfcParameterAttribute).GetProperty("Length2"));
                    valuesList.Add(rfcParameter.Length2);
                    // Decimals is set only when it is positive, so a zero value keeps the
                    // attribute's own default.
                    if (rfcParameter.Decimals > 0)
                    {
                        propertiesList.Add(typeof(RfcParameterAttribute).GetProperty("Decimals"));
                        valuesList.Add(rfcParameter.Decimals);
                    }
                }

                // CustomAttributeBuilder needs a typed PropertyInfo array, so the ArrayList is
                // copied into one. Its order must match valuesList index for index.
                PropertyInfo[] parameterProperties = new PropertyInfo[propertiesList.Count];
                for (int j = 0; j < propertiesList.Count; j++)
                {
                    parameterProperties[j] = (PropertyInfo)propertiesList[j];
                }

                ConstructorInfo paramConstructor = typeof(RfcParameterAttribute).GetConstructor(Type.EmptyTypes);

                customAttributeBuilder = new CustomAttributeBuilder(paramConstructor, new object[] { }, parameterProperties, valuesList.ToArray() );

                parameterBuilder.SetCustomAttribute(customAttributeBuilder);
			
            }
        }

		///<summary> 
		/// This function suppose to create ILs equivalent to the SAPFinction bilt in the follwoing forrm:
		///  object[] obj = null;
		///	 obj = SAPInvoke(new object[] { CopaValuesToDataTable, record.CO_BUY, record.CO_BUY_INT, record.CO_INT, record.CO_INT_INT, record.CO_INT_INT_INT, record.CO_INV_INT });
		///	 record.CO_INT_INT_INT = ((int)obj[0]);
		///	 record.CO_INV_INT = ((int)obj[1]);
		///</summary>
        private static void CreateMethodBody(ModuleBuilder targetModule, MethodBuilder methodBuilder, ERPFunctionMetadata functionInfo, string structureNameSpace)
        {
            
            ILGenerator iLGenerator = methodBuilder.GetILGenerator();

            //DeclareLocal: object[] obj, object[] inparms
            iLGenerator.DeclareLocal(typeof(object[]));
            iLGenerator.DeclareLocal(typeof(object[]));

            //obj = null;
            iLGenerator.Emit(OpCodes.Ldnull);
            iLGenerator.Emit(OpCodes.Stloc_0);

            // Pushes this as the instance for the SAPInvoke call, which is emitted after the name
            // and the input array are on the stack.
            iLGenerator.Emit(OpCodes.Ldarg_0);

			// SAPInvoke(	"bapi name", new object[]{....})
            // is used to call sapinvoke internal function: SAPInvoke(string, object[])
            iLGenerator.Emit(OpCodes.Ldstr, functionInfo.Name);

			// count the number of input/inoutput parameters
            int numParams = 0;
            // Sizes the input array to the number of IN and INOUT parameters. For example, with
            // one IN, one INOUT and one OUT parameter the array is object[2], and the INOUT value
            // goes to index 1.
            for (int i = 0; i < functionInfo.Parameters.Count; i++)
            {
                RFCINOUT paramDirection = SAPMetadataConversion.ConvertERPParameterAttributesToRFC(functionInfo.Parameters[i]).Direction;
                if ((paramDirection == RFCINOUT.INOUT)
                    || (paramDirection == RFCINOUT.IN))
                {
                    numParams++;
                }
            }
			// creates a new object[numParams] and store it in InParams
            iLGenerator.Emit(OpCodes.Ldc_I4, numParams);
            iLGenerator.Emit(OpCodes.Newarr, typeof(object));
            iLGenerator.Emit(OpCodes.Stloc_1);

            // Index into the input array. It advances only for non-OUT parameters, so it differs
            // from i whenever an OUT parameter comes earlier.
            int parametersCount = 0;    //Current overall number of parameters.

			// run thorow all parameters.
			for (int i = 0; i < functionInfo.Parameters.Count; i++)
			{
				// Get the parameter information.
				RfcParameterAttribute rfcParameter  = SAPMetadataConversion.ConvertERPParameterAttributesToRFC(functionInfo.Parameters[i]);
				RFCTYPE type      = rfcParameter.RfcType;
				RFCINOUT direction = rfcParameter.Direction;
				
				//	that is, if the paramters is IN or INOUT
				if (direction != RFCINOUT.OUT) // parameter is not an output param
				{
					// Load inparams - local variable 1
					// object[] inParms -> the standard object containing the parameters that is passed to SAPInvoke
					
					//array element parameters
					iLGenerator.Emit(OpCodes.Ldloc_1);
					// array index 
					iLGenerator.Emit(OpCodes.Ldc_I4, parametersCount);
					// variable for parameter (from 0 with 0 reserved to *this)
					iLGenerator.Emit(OpCodes.Ldarg, i+1);
					// An INOUT argument, and a table argument of any direction, is a managed
					// reference, so the current value is read through it before being stored:
					// Ldobj reads a value type, Ldind_Ref an object reference.
					if ((direction == RFCINOUT.INOUT) || (RFCTYPE.RFCTYPE_ITAB == type))
					{
						//if this is a inout or table parameter - get the actual value (pointer)
						Type argumentType = GetTypeFromRfcType(targetModule, type, direction, rfcParameter.Structure, structureNameSpace).GetElementType();
						if (argumentType.IsValueType)
							iLGenerator.Emit(OpCodes.Ldobj, argumentType);
						else
							iLGenerator.Emit(OpCodes.Ldind_Ref);

					}
                    // Value-type inputs are boxed as their own type: int, decimal (BCD) or double (FLOAT).
                    if ((RFCTYPE.RFCTYPE_INT == type) || (RFCTYPE.RFCTYPE_INT2 == type) || (RFCTYPE.RFCTYPE_INT1 == type) || (RFCTYPE.RFCTYPE_BCD == type) || (RFCTYPE.RFCTYPE_FLOAT == type))
                    {
                        iLGenerator.Emit(OpCodes.Box, GetTypeFromRfcType(targetModule, type, RFCINOUT.IN, null, structureNameSpace));
                    }
					//array[i] = parameter
					iLGenerator.Emit(OpCodes.Stelem_Ref);
					parametersCount++;
				} 
			}   // End of loop that loads input parameters.


			// Call BAPI function, pop return value, and store it in local 0
			iLGenerator.Emit(OpCodes.Ldloc_1);

			// Here we know that this method / constuctor invisiable to all parties, we don't need to handle this for UNICODE:
			MethodInfo info = typeof(SAPClient).GetMethod("SAPInvoke", BindingFlags.Instance | BindingFlags.NonPublic );
            // SAPInvoke is an instance method that is not public, found on SAPClient. The
            // generated type can reach it only because it derives from SAPClient.
            iLGenerator.Emit(OpCodes.Call, info);

			//assignment of the result (return object) to local varaible 0.
			iLGenerator.Emit(OpCodes.Stloc_0);



			// Fill output params - loop through the local metadata

			parametersCount = 0;    // Must reset parameter counter to reuse for output params.

			// The result array holds only the OUT and INOUT values, in parameter order, so
			// parametersCount indexes it again from zero.
			for (int i = 0; i < functionInfo.Parameters.Count; i++)
			{
				RfcParameterAttribute rfcParameter = SAPMetadataConversion.ConvertERPParameterAttributesToRFC(functionInfo.Parameters[i]);
				RFCINOUT direction = rfcParameter.Direction;
				
				//If this is an imput parameter(IMPORT) - nothing to do.
				if (direction != RFCINOUT.IN)
				{
					// Assign store value to reference: obj*->obj[i] (unbox).

					// type *byRef = (type)obj[i];
					iLGenerator.Emit(OpCodes.Ldarg, i+1);
                    
                    
					// Load BAPI result from local variable 0
					iLGenerator.Emit(OpCodes.Ldloc_0);
					iLGenerator.Emit(OpCodes.Ldc_I4, parametersCount);
					iLGenerator.Emit(OpCodes.Ldelem_Ref);
					rfcParameter = SAPMetadataConversion.ConvertERPParameterAttributesToRFC(functionInfo.Parameters[i]);
					RFCTYPE type = rfcParameter.RfcType;
					switch (type)
					{
						case RFCTYPE.RFCTYPE_CHAR :
						case RFCTYPE.RFCTYPE_DATE :
						case RFCTYPE.RFCTYPE_TIME :
						case RFCTYPE.RFCTYPE_NUM :
						case RFCTYPE.RFCTYPE_STRING :
						case RFCTYPE.RFCTYPE_XSTRING :
                            iLGenerator.Emit(OpCodes.Castclass, Type.GetType("System.String"));
							iLGenerator.Emit(OpCodes.Stind_Ref);
							break;
                        case RFCTYPE.RFCTYPE_INT :
                        case RFCTYPE.RFCTYPE_INT2 :
                        case RFCTYPE.RFCTYPE_INT1 :
                            // The result element is a boxed int, so it is unboxed and read as a
                            // 32-bit value before being stored through the int reference.
                            iLGenerator.Emit(OpCodes.Unbox, typeof(int));
                            iLGenerator.Emit(OpCodes.Ldind_I4);
                            iLGenerator.Emit(OpCodes.Stind_I4);
                            break;
                        case RFCTYPE.RFCTYPE_BCD :
                        case RFCTYPE.RFCTYPE_FLOAT :
                            // The result element is boxed as the parameter's own value type,
                            // decimal or double, as the inputs are boxed above.
                            Type valueType = GetTypeFromRfcType(targetModule, type, RFCINOUT.IN, null, structureNameSpace);
                            iLGenerator.Emit(OpCodes.Unbox, valueType);
                            iLGenerator.Emit(OpCodes.Ldobj, valueType);
                            iLGenerator.Emit(OpCodes.Stobj, valueType);
                            break;
                        case RFCTYPE.RFCTYPE_BYTE :
                            iLGenerator.Emit(OpCodes.Castclass, typeof(byte[]));
                            iLGenerator.Emit(OpCodes.Stind_Ref);
                            break;
						case RFCTYPE.RFCTYPE_STRUCTURE :
							//parameter.Structure is the actual structure type
                            rfcParameter = SAPMetadataConversion.ConvertERPParameterAttributesToRFC(functionInfo.Parameters[i]);
							// The structure type is looked up by its full name in the module being
							// built, so that structure must already have been added.
							string typeName = string.Format("{0}.{1}", structureNameSpace, rfcParameter.Structure);
							Type paramType = targetModule.GetType(typeName);
							iLGenerator.Emit(OpCodes.Castclass, paramType);
							iLGenerator.Emit(OpCodes.Stind_Ref);
							break;
						case RFCTYPE.RFCTYPE_ITAB :
							//array of structs*. need to strip * to get the name of item structure. 
                            rfcParameter = SAPMetadataConversion.ConvertERPParameterAttributesToRFC(functionInfo.Parameters[i]);
							typeName = string.Format("{0}.{1}",structureNameSpace, rfcParameter.Structure);
							// Table types are named after their row structure with a "Table"
							// suffix. For example, structure "ADDR" maps to "<ns>.ADDRTable",
							// while a name already ending in "Table" is used unchanged.
							if ( !typeName.EndsWith("Table") )
							{
								typeName+="Table";
							}
							
							Type tableType = targetModule.GetType(typeName);

							iLGenerator.Emit(OpCodes.Castclass, tableType);
							iLGenerator.Emit(OpCodes.Stind_Ref);
							break;
					}
					// Increment counter. - the offset on the ourput params array
					parametersCount++;
				}
			}   // End of loop that fills output params.

			// have to be called after all assignments
			iLGenerator.Emit(OpCodes.Ret);
        }

		/// <summary>
		/// Maps an RFC type to the CLR parameter type. IN parameters are passed by value, and other
		/// directions use the by-reference form. Unknown types ignore direction, so they are never
		/// by-reference.
		/// </summary>
		public static Type GetTypeFromRfcType(ModuleBuilder targetModule, RFCTYPE rfctype, RFCINOUT direction, string structureName, string structureNameSpace)
		{
			Type result = null;
            string tableName = string.Empty, typeName = string.Empty;
			switch (rfctype)
			{
				case RFCTYPE.RFCTYPE_CHAR :
				case RFCTYPE.RFCTYPE_DATE :
				case RFCTYPE.RFCTYPE_TIME :
				case RFCTYPE.RFCTYPE_NUM :
				case RFCTYPE.RFCTYPE_STRING :
				case RFCTYPE.RFCTYPE_XSTRING :
                    result = (direction == RFCINOUT.IN)? typeof(string) : Type.GetType("System.String&");
					break;
                case RFCTYPE.RFCTYPE_INT :
                case RFCTYPE.RFCTYPE_INT2 :
                case RFCTYPE.RFCTYPE_INT1 :
                    result = (direction == RFCINOUT.IN) ? typeof(int) : Type.GetType("System.Int32&");
					break;
				case RFCTYPE.RFCTYPE_BCD :
                    result = (direction == RFCINOUT.IN)? typeof(decimal) : Type.GetType("System.Decimal&");
					break;
                case RFCTYPE.RFCTYPE_FLOAT:
                    result = (direction == RFCINOUT.IN) ? typeof(double) : Type.GetType("System.Double&");
					break;
				case RFCTYPE.RFCTYPE_BYTE :
					result = (direction == RFCINOUT.IN) ? typeof(byte[]) : Type.GetType("System.Byte[]&");
					break;
				case RFCTYPE.RFCTYPE_STRUCTURE :
					typeName = string.Format("{0}.{1}", structureNameSpace, structureName);
                    // With the "&" suffix, ModuleBuilder.GetType returns the by-reference form of
                    // the structure type. Without a matching type it returns null.
                    result = (direction == RFCINOUT.IN) ? targetModule.GetType(typeName) : targetModule.GetType(typeName + "&");
					break;
				case RFCTYPE.RFCTYPE_ITAB :
					tableName = string.Format("{0}.{1}", structureNameSpace, structureName);
					if ( !tableName.EndsWith("Table") )
					{
						tableName+="Table";
					}
					// Table parameters are always by-reference, whatever their direction.
					return targetModule.GetType(tableName+"&");
				default :
					// Any RFC type not listed above becomes a string parameter passed by value.
					result = typeof(string);
					break;
			}
			return result;
		}
		#endregion
	}
}
