/*
 * Names three database connection kinds: SQL Server, OLE DB and ODBC.
 */
namespace GalsaRel.DatabaseManager
{
    public enum DBConnectionType
    {
        SQL_SERVER,
        OLEDB,
        ODBC
    }
}
