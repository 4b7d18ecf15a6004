using System;
using System.Data.Odbc;

namespace ConvertToUnicodeDB
{
    /// <summary>
    /// Database type
    /// </summary>
    public enum DBMS_TYPE 
    {
        /// <summary>
        /// None
        /// </summary>
        eNone = 0,
        /// <summary>
        /// Microsoft SQL Server
        /// </summary>
        eMSSQL = 1,
        /// <summary>
        /// Oracle
        /// </summary>
        eORACLE = 2,
        /// <summary>
        /// MySQL
        /// </summary>
        eMYSQL = 3,
        /// <summary>
        /// Access Database
        /// </summary>
        eACCESS = 4
    }

    /// <summary>
    /// The basic interface of a unicode database convertor
    /// </summary>
    public interface IUnicodeDBConvertor
    {
        /// <summary>
        /// Test whether the connection string is proper 
        /// </summary>
        /// <param name="connectionString">Connection string such as: Driver={Oracle in OraDB10g_home};Dbq=sampledb;Uid=user;Pwd=password</param>
        /// <returns>true: acceptable, false: failed</returns>
        bool TestConnection(string connectionString);
        
        /// <summary>
        /// Create a database connection By connectionString
        /// </summary>
        /// <param name="connectionString">Connection string</param>
        /// <returns>A database connection instance</returns>
        OdbcConnection CreateConnection(string connectionString);
        
        /// <summary>
        /// Convert the database to unicode
        /// </summary>
        /// <param name="conn">Connection object</param>
        /// <returns>true: succeeded, false: failed</returns>
        bool ToUnicodeDB(OdbcConnection conn);
    }

    /// <summary>
    /// The progress delegate
    /// </summary>
    /// <param name="obj">Databae converter object</param>
    public delegate void ProgressBarEvent(DatabaseConvertor obj);

    /// <summary>
    /// The messages delegate
    /// </summary>
    /// <param name="obj">Databae converter object</param>
    public delegate void ProgressMessageEvent(DatabaseConvertor obj);
}
