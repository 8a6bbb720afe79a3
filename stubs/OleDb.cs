// Stand-in for the Access engine behind System.Data.OleDb, which Mono does not implement. It opens
// the Data Source of the connection string as an SQLite file through Mono.Data.Sqlite, binds the ?
// parameters in order, and reads the SQL as Jet does where SQLite differs.
namespace System.Data.OleDb;

using System.Collections.Generic;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

public sealed class OleDbConnection
{
    internal SqliteConnection Sqlite;

    public string ConnectionString { get; set; }

    public void Open()
    {
        DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
        string file = ((string)builder["Data Source"]).Replace('\\', '/');
        Sqlite = new SqliteConnection("Data Source=" + file + ";FailIfMissing=True");
        Sqlite.Open();
    }

    public void Close()
    {
        Sqlite?.Close();
    }
}

public sealed class OleDbParameterCollection : List<object>
{
    public void AddWithValue(string parameterName, object value)
    {
        Add(value);
    }
}

public sealed class OleDbCommand
{
    private readonly string commandText;
    private readonly OleDbConnection connection;

    public OleDbCommand()
    {
    }

    public OleDbCommand(string cmdText, OleDbConnection connection)
    {
        commandText = cmdText;
        this.connection = connection;
    }

    public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

    public OleDbDataReader ExecuteReader()
    {
        SqliteCommand command = new SqliteCommand(AsJet(commandText), connection.Sqlite);
        foreach (object value in Parameters)
        {
            command.Parameters.Add(new SqliteParameter { Value = value });
        }
        return new OleDbDataReader(command.ExecuteReader());
    }

    // Jet reads a HAVING in a statement without GROUP BY as a condition on the rows, joined by AND to
    // the WHERE, while SQLite would test it against the one summed row.
    private static string AsJet(string sql)
    {
        Match having = Regex.Match(sql, @"\bHAVING\b", RegexOptions.IgnoreCase);
        if (!having.Success || Regex.IsMatch(sql, @"\bGROUP\s+BY\b", RegexOptions.IgnoreCase))
        {
            return sql;
        }
        string head = sql.Substring(0, having.Index);
        string condition = "(" + sql.Substring(having.Index + having.Length).Trim().TrimEnd(';') + ")";
        Match where = Regex.Match(head, @"\bWHERE\b", RegexOptions.IgnoreCase);
        return where.Success
            ? head.Substring(0, where.Index) + "WHERE (" + head.Substring(where.Index + where.Length).Trim() + ") AND " + condition
            : head + "WHERE " + condition;
    }
}

public sealed class OleDbDataReader
{
    private readonly SqliteDataReader reader;

    internal OleDbDataReader(SqliteDataReader reader)
    {
        this.reader = reader;
    }

    public object this[int ordinal] => reader.GetValue(ordinal);

    public int FieldCount => reader.FieldCount;

    public bool Read() => reader.Read();

    public void Close() => reader.Close();
}
