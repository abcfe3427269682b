using System.Configuration;
using MySqlConnector;

/// <summary>
/// Reads and writes MariaDB directly, with parameters: rows that no job of the library writes, and
/// what a job stored.
/// </summary>
static class MariaDb
{
    public static object Scalar(string sql, params (string Name, object Value)[] parameters)
    {
        using var connection = new MySqlConnection(ConfigurationManager.ConnectionStrings["MariaDB"].ConnectionString);
        connection.Open();
        using var command = new MySqlCommand(sql, connection);
        foreach (var (name, value) in parameters)
            command.Parameters.AddWithValue(name, value);
        return command.ExecuteScalar();
    }
}
