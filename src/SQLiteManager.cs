/*
 * A lazily created singleton that opens an in-memory SQLite database on first use and runs
 * master.sql into it, so every later query reads that loaded copy. All reads go through
 * executeQuery, which builds a DataTable that types INT-named columns as int and the rest as
 * string; this matches the casts in the table constructors. Table names are checked against a
 * fixed list before being put into SQL text, while values go in as parameters.
 */
using System;
using System.IO;
using Microsoft.Data.Sqlite;

/// <summary>
/// マスターデータ(SQLite)の読み出し
/// </summary>
public class SQLiteManager
{
	// マスターデータのテーブル名
	private static readonly string[] TABLE_NAMES = { "character", "skill", "monster", "item", "dungeon" };

	private static SQLiteManager instance;
	private SqliteConnection connection;

	public static SQLiteManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new SQLiteManager();
			}
			return instance;
		}
	}

	private SQLiteManager()
	{
		// The SQLite native provider must be initialised before a connection opens.
		SQLitePCL.Batteries_V2.Init();
		// The database exists only while this connection stays open.
		connection = new SqliteConnection("Data Source=:memory:");
		connection.Open();

		// master.sql を一度だけ流し込む
		string sql = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "master.sql"));
		// The whole file is sent as one command text.
		using (SqliteCommand command = connection.CreateCommand())
		{
			command.CommandText = sql;
			command.ExecuteNonQuery();
		}
	}

	/// <summary>
	/// テーブルの全行をid順で取得
	/// </summary>
	public DataTable getDataTable(string name)
	{
		// The name is quoted and already checked against the list.
		return executeQuery("SELECT * FROM \"" + checkTableName(name) + "\" ORDER BY id");
	}

	/// <summary>
	/// idで1行取得 (無ければnull)
	/// </summary>
	public DataRow getRow(string name, int id)
	{
		DataTable table = executeQuery("SELECT * FROM \"" + checkTableName(name) + "\" WHERE id = @id", new SqliteParameter("@id", id));
		if (table.Rows.Count == 0)
		{
			return null;
		}
		return table.Rows[0];
	}

	/// <summary>
	/// 召喚書の種類に応じたキャラクターをランダムに取得
	/// </summary>
	public CharacterTable getSummonCharacter(int itemType)
	{
		DataTable table;
		// BETWEEN is inclusive, so types 1 to 3 are all eligible.
		if (itemType == (int)ItemModel.ITEM_TYPE.SUMMON_BOOK)
		{
			// レアの召喚書はどの種族でも
			table = executeQuery("SELECT id FROM \"character\" WHERE type BETWEEN @min AND @max ORDER BY id",
				new SqliteParameter("@min", (int)CharacterModel.TYPE.GOOD), new SqliteParameter("@max", (int)CharacterModel.TYPE.BAD));
		}
		else
		{
			// Item types not listed leave type 0 in the query.
			int type = 0;
			switch (itemType)
			{
				case (int)ItemModel.ITEM_TYPE.SUMMON_GOOD:
					type = (int)CharacterModel.TYPE.GOOD;
					break;
				case (int)ItemModel.ITEM_TYPE.SUMMON_NEUTRAL:
					type = (int)CharacterModel.TYPE.NEUTRAL;
					break;
				case (int)ItemModel.ITEM_TYPE.SUMMON_EVIL:
					type = (int)CharacterModel.TYPE.BAD;
					break;
			}
			table = executeQuery("SELECT id FROM \"character\" WHERE type = @type ORDER BY id", new SqliteParameter("@type", type));
		}
		// Range with ints excludes the max, so each row index from 0 to count-1 is equally likely.
		DataRow row = table.Rows[UnityEngine.Random.Range(0, table.Rows.Count)];
		return new CharacterTable((int)row["id"]);
	}

	// テーブル名はパラメータにできないので既知の名前だけ通す
	private string checkTableName(string name)
	{
		// Only exact, case-sensitive matches pass.
		if (Array.IndexOf(TABLE_NAMES, name) < 0)
		{
			throw new ArgumentException("unknown table: " + name);
		}
		return name;
	}

	// INTEGER列はint、それ以外は文字列(NULLは"")のDataTableにする
	private DataTable executeQuery(string sql, params SqliteParameter[] parameters)
	{
		DataTable table = new DataTable();
		using (SqliteCommand command = connection.CreateCommand())
		{
			command.CommandText = sql;
			command.Parameters.AddRange(parameters);
			using (SqliteDataReader reader = command.ExecuteReader())
			{
				bool[] isInt = new bool[reader.FieldCount];
				for (int i = 0; i < reader.FieldCount; i++)
				{
					// Any declared type name containing INT, such as INTEGER or BIGINT, becomes an
					// int column.
					isInt[i] = reader.GetDataTypeName(i).ToUpperInvariant().Contains("INT");
					table.Columns.Add(reader.GetName(i), isInt[i] ? typeof(int) : typeof(string));
				}
				while (reader.Read())
				{
					object[] values = new object[reader.FieldCount];
					for (int i = 0; i < reader.FieldCount; i++)
					{
						if (isInt[i])
						{
							// NULL becomes 0 in int columns and an empty string in text columns.
							values[i] = reader.IsDBNull(i) ? 0 : reader.GetInt32(i);
						}
						else
						{
							values[i] = reader.IsDBNull(i) ? string.Empty : reader.GetString(i);
						}
					}
					table.Rows.Add(values);
				}
			}
		}
		return table;
	}
}
