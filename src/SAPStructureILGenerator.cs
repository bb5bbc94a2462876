using System;
using System.Collections;
using System.Reflection;
using System.Reflection.Emit;
using SAP.Connector; //Connector.dll

namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// Emits the structure and table classes of a proxy assembly, in the form of the hand-written
	/// ones in RFC.cs: a SAPStructure subclass with one RfcField property per field, and a SAPTable
	/// subclass with a typed indexer over its rows.
	/// </summary>
	internal sealed class SAPStructureILGenerator
	{
		private SAPStructureILGenerator() {}

		/// <summary>
		/// Defines and finishes "&lt;namespace&gt;.&lt;structure name&gt;". Properties are named
		/// after the ABAP fields and typed as GetTypeFromRfcType maps an IN parameter. Both byte
		/// layouts (Length/Offset and Length2/Offset2) are written, and the connector picks one by
		/// its connection, so isUnicode changes nothing in the emitted type.
		/// </summary>
		public static void CreateStructure(ModuleBuilder targetModule, ERPStructureMetadata structureInfo, string structureNameSpace, bool isUnicode)
		{
			TypeBuilder structureType = targetModule.DefineType(
				string.Format("{0}.{1}", structureNameSpace, structureInfo.Name),
				TypeAttributes.Public | TypeAttributes.Serializable | TypeAttributes.BeforeFieldInit, typeof(SAPStructure));

			// [RfcStructure(AbapName = "...", Length = ..., Length2 = ...)]
			structureType.SetCustomAttribute(new CustomAttributeBuilder(
				typeof(RfcStructureAttribute).GetConstructor(Type.EmptyTypes),
				new object[] { },
				new PropertyInfo[] {
					typeof(RfcStructureAttribute).GetProperty("AbapName"),
					typeof(RfcStructureAttribute).GetProperty("Length"),
					typeof(RfcStructureAttribute).GetProperty("Length2") },
				new object[] { structureInfo.Name, structureInfo.Length, structureInfo.Length2 }));

			structureType.DefineDefaultConstructor(MethodAttributes.Public);

			foreach (ERPFieldMetadata field in structureInfo.Fields)
			{
				RFCTYPE rfcType = SAPMetadataConversion.ERPTypeToRfcType(field.ERPType);
				Type fieldType = SAPFunctionILGenerator.GetTypeFromRfcType(targetModule, rfcType, RFCINOUT.IN, field.Name, structureNameSpace);

				FieldBuilder fieldBuilder = structureType.DefineField("_" + field.Name, fieldType, FieldAttributes.Private);
				PropertyBuilder propertyBuilder = structureType.DefineProperty(field.Name, PropertyAttributes.None, fieldType, null);

				MethodBuilder getter = structureType.DefineMethod("get_" + field.Name,
					MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig,
					fieldType, Type.EmptyTypes);
				ILGenerator iLGenerator = getter.GetILGenerator();
				iLGenerator.Emit(OpCodes.Ldarg_0);
				iLGenerator.Emit(OpCodes.Ldfld, fieldBuilder);
				iLGenerator.Emit(OpCodes.Ret);

				MethodBuilder setter = structureType.DefineMethod("set_" + field.Name,
					MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig,
					typeof(void), new Type[] { fieldType });
				iLGenerator = setter.GetILGenerator();
				iLGenerator.Emit(OpCodes.Ldarg_0);
				iLGenerator.Emit(OpCodes.Ldarg_1);
				iLGenerator.Emit(OpCodes.Stfld, fieldBuilder);
				iLGenerator.Emit(OpCodes.Ret);

				propertyBuilder.SetGetMethod(getter);
				propertyBuilder.SetSetMethod(setter);

				// [RfcField(AbapName = "...", RfcType = ..., Length = ..., Length2 = ..., Offset = ..., Offset2 = ...)]
				propertyBuilder.SetCustomAttribute(new CustomAttributeBuilder(
					typeof(RfcFieldAttribute).GetConstructor(Type.EmptyTypes),
					new object[] { },
					new PropertyInfo[] {
						typeof(RfcFieldAttribute).GetProperty("AbapName"),
						typeof(RfcFieldAttribute).GetProperty("RfcType"),
						typeof(RfcFieldAttribute).GetProperty("Length"),
						typeof(RfcFieldAttribute).GetProperty("Length2"),
						typeof(RfcFieldAttribute).GetProperty("Offset"),
						typeof(RfcFieldAttribute).GetProperty("Offset2") },
					new object[] { field.Name, rfcType, field.Length, field.Length2, field.Offset, field.Offset2 }));
			}

			structureType.CreateType();
		}

		/// <summary>
		/// Defines and finishes "&lt;namespace&gt;.&lt;row&gt;Table". A table's metadata holds one
		/// field, named after its row structure, which must already be in targetModule.
		/// </summary>
		public static void CreateTable(ModuleBuilder targetModule, ERPStructureMetadata tableInfo, string structureNameSpace)
		{
			string rowName = tableInfo.Fields[0].Name;
			Type rowType = targetModule.GetType(string.Format("{0}.{1}", structureNameSpace, rowName));

			TypeBuilder tableType = targetModule.DefineType(
				string.Format("{0}.{1}Table", structureNameSpace, rowName),
				TypeAttributes.Public | TypeAttributes.Serializable | TypeAttributes.BeforeFieldInit, typeof(SAPTable));

			// C# indexers are the default member "Item".
			tableType.SetCustomAttribute(new CustomAttributeBuilder(
				typeof(DefaultMemberAttribute).GetConstructor(new Type[] { typeof(string) }),
				new object[] { "Item" }));

			tableType.DefineDefaultConstructor(MethodAttributes.Public);

			MethodInfo getList = typeof(CollectionBase).GetProperty("List", BindingFlags.Instance | BindingFlags.NonPublic).GetGetMethod(true);

			// public <row> this[int index] { get { return (<row>) List[index]; } set { List[index] = value; } }
			PropertyBuilder indexer = tableType.DefineProperty("Item", PropertyAttributes.None, rowType, new Type[] { typeof(int) });

			MethodBuilder getter = tableType.DefineMethod("get_Item",
				MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig,
				rowType, new Type[] { typeof(int) });
			ILGenerator iLGenerator = getter.GetILGenerator();
			iLGenerator.Emit(OpCodes.Ldarg_0);
			iLGenerator.Emit(OpCodes.Call, getList);
			iLGenerator.Emit(OpCodes.Ldarg_1);
			iLGenerator.Emit(OpCodes.Callvirt, typeof(IList).GetProperty("Item").GetGetMethod());
			iLGenerator.Emit(OpCodes.Castclass, rowType);
			iLGenerator.Emit(OpCodes.Ret);

			MethodBuilder setter = tableType.DefineMethod("set_Item",
				MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig,
				typeof(void), new Type[] { typeof(int), rowType });
			iLGenerator = setter.GetILGenerator();
			iLGenerator.Emit(OpCodes.Ldarg_0);
			iLGenerator.Emit(OpCodes.Call, getList);
			iLGenerator.Emit(OpCodes.Ldarg_1);
			iLGenerator.Emit(OpCodes.Ldarg_2);
			iLGenerator.Emit(OpCodes.Callvirt, typeof(IList).GetProperty("Item").GetSetMethod());
			iLGenerator.Emit(OpCodes.Ret);

			indexer.SetGetMethod(getter);
			indexer.SetSetMethod(setter);

			// public override Type GetElementType() { return typeof(<row>); }
			MethodBuilder getElementType = tableType.DefineMethod("GetElementType",
				MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.HideBySig,
				typeof(Type), Type.EmptyTypes);
			iLGenerator = getElementType.GetILGenerator();
			iLGenerator.Emit(OpCodes.Ldtoken, rowType);
			iLGenerator.Emit(OpCodes.Call, typeof(Type).GetMethod("GetTypeFromHandle"));
			iLGenerator.Emit(OpCodes.Ret);

			// public override object CreateNewRow() { return new <row>(); }
			MethodBuilder createNewRow = tableType.DefineMethod("CreateNewRow",
				MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.HideBySig,
				typeof(object), Type.EmptyTypes);
			iLGenerator = createNewRow.GetILGenerator();
			iLGenerator.Emit(OpCodes.Newobj, rowType.GetConstructor(Type.EmptyTypes));
			iLGenerator.Emit(OpCodes.Ret);

			tableType.CreateType();
		}
	}
}
