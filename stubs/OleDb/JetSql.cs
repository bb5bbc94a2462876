// Part of the stand-in for the Jet OLE DB provider: rewrites the Jet SQL that the project sends into
// SQL that SQLite runs with Jet's meaning.
using System;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
	/// <summary>
	/// Translation of the Jet SQL constructs SQLite lacks or reads differently.
	/// </summary>
	internal class JetSql
	{
		/// <summary>
		/// "select [distinct] top n ..." becomes "select [distinct] ... limit n".
		/// </summary>
		private static readonly Regex Top = new Regex(@"^\s*select\s+(distinct\s+)?top\s+(\d+)\s+", RegexOptions.IgnoreCase);

		/// <summary>
		/// DSum("expr", "domain", "criteria") becomes a SUM subquery.
		/// </summary>
		private static readonly Regex DSum = new Regex(@"DSum\(\s*""([^""]*)""\s*,\s*""([^""]*)""\s*,\s*""([^""]*)""\s*\)", RegexOptions.IgnoreCase);

		/// <summary>
		/// "create table name (...)"
		/// </summary>
		private static readonly Regex CreateTable = new Regex(@"^\s*create\s+table\s+(\[?\w+\]?)", RegexOptions.IgnoreCase);

		/// <summary>
		/// A column "name Integer Identity(1, 1)"
		/// </summary>
		private static readonly Regex Identity = new Regex(@"(\[?\w+\]?)\s+Integer\s+Identity\(\s*1\s*,\s*1\s*\)", RegexOptions.IgnoreCase);

		/// <summary>
		/// The MEMO type, which SQLite would give numeric affinity
		/// </summary>
		private static readonly Regex Memo = new Regex(@"\bMEMO\b", RegexOptions.IgnoreCase);

		/// <summary>
		/// A text type "Text(n)" or "char(n)"
		/// </summary>
		private static readonly Regex TextType = new Regex(@"\b(Text|char)\b(\s*\(\s*\d+\s*\))?", RegexOptions.IgnoreCase);

		public static string Translate(string jetSql)
		{
			string sql = DSum.Replace(jetSql, "(SELECT SUM($1) FROM $2 WHERE $3)");

			Match top = Top.Match(sql);
			if (top.Success)
			{
				sql = string.Format("select {0}{1} limit {2}", top.Groups[1].Value, sql.Substring(top.Length).TrimEnd().TrimEnd(';'), top.Groups[2].Value);
			}

			Match create = CreateTable.Match(sql);
			if (create.Success)
			{
				// Jet compares, sorts and indexes text without regard to case.
				sql = TextType.Replace(Memo.Replace(sql, "TEXT"), "$0 COLLATE NOCASE");

				// SQLite numbers only an INTEGER PRIMARY KEY by itself, so the identity column is
				// filled from the row id by a trigger after each insert: 1, 2, 3, ... as Jet counts.
				Match identity = Identity.Match(sql);
				if (identity.Success)
				{
					string table = create.Groups[1].Value;
					string column = identity.Groups[1].Value;
					sql = string.Format("{0}{1} Integer{2};\ncreate trigger [{3}_{4}_IDENTITY] after insert on {5} begin update {5} set {1} = NEW.rowid where rowid = NEW.rowid; end",
						sql.Substring(0, identity.Index), column, sql.Substring(identity.Index + identity.Length).TrimEnd().TrimEnd(';'),
						table.Trim('[', ']'), column.Trim('[', ']'), table);
				}
			}

			return sql;
		}
	}
}
