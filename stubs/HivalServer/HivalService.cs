// Stand-in for the app server: one instance a session, over one in-memory SQLite database that all
// sessions share. Values go to the database as parameters bound to the ? marks of the SQL.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KactusDiscovery;
using KGnHivalBD.ServiceReference;
using Mono.Data.Sqlite;

namespace HivalServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class HivalService : IHivalWcfService
    {
        private static readonly SqliteConnection db = OpenDatabase();
        private string user;
        private string company;

        public static ServiceHost Open(int port)
        {
            ServiceHost host = new ServiceHost(typeof(HivalService));
            KnownTypesSerializerBehavior.Apply(host.AddServiceEndpoint(typeof(IHivalWcfService), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/KGnHival"));
            host.Open();
            return host;
        }

        private static SqliteConnection OpenDatabase()
        {
            SqliteConnection connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            using (SqliteCommand command = new SqliteCommand("CREATE TABLE SALIDAS (PROGRAMA, USUARIO, EMPRESA); CREATE TABLE PROGRAMAS (CODIGO, RUTA)", connection))
            {
                command.ExecuteNonQuery();
            }
            return connection;
        }

        /// <summary>
        /// Runs sql with values bound to its ? marks in order, and returns at most count rows (all
        /// when count is -1), each an object[] with DBNull given as null.
        /// </summary>
        private static object[] Query(string sql, object[] values, int count = -1)
        {
            lock (db)
            {
                using (SqliteCommand command = new SqliteCommand(sql, db))
                {
                    foreach (object value in values ?? new object[0])
                    {
                        command.Parameters.Add(new SqliteParameter { Value = value });
                    }
                    List<object> rows = new List<object>();
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (rows.Count != count && reader.Read())
                        {
                            object[] row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row.Select(value => value is DBNull ? null : value).ToArray());
                        }
                    }
                    return rows.ToArray();
                }
            }
        }

        private static object[] FirstColumn(string sql, object[] values)
        {
            return Query(sql, values).Select(row => ((object[])row)[0]).ToArray();
        }

        private static string Quoted(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        private void CheckLogin()
        {
            if (user == null)
            {
                throw new FaultException("La sesion no ha iniciado: ejecute ProgramLogin");
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = Convert.ToString(pDataIN.ElementAtOrDefault(0));
            if (name == "" || Convert.ToString(pDataIN.ElementAtOrDefault(1)) == "")
            {
                pDataOUT = null;
                pStError = "Usuario o clave vacios";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user, DateTime.Now };
            pStError = "";
            return 0;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            try
            {
                pDataOUT = Query((string)pDataIN[0], pDataIN.Skip(1).ToArray());
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = null;
                pStError = ex.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            return string.Join(",", FirstColumn("SELECT name FROM sqlite_master WHERE type = 'table'", null));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            CheckLogin();
            return FirstColumn("SELECT name FROM pragma_table_info(?)", new object[] { ProviderName });
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            CheckLogin();
            object[] rows = Query(CommandText == "" ? "SELECT * FROM " + Quoted(ProviderName) : CommandText, Params, Count);
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            CheckLogin();
            object[] key = (object[])AS_GetParams(ProviderName, ref OwnerData);
            return Query("SELECT * FROM " + Quoted(ProviderName) + " WHERE " + Quoted((string)key[0]) + " = ?", new object[] { Row }, 1).FirstOrDefault();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin();
            return Data;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckLogin();
            List<object> errors = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                try
                {
                    Query("INSERT INTO " + Quoted(ProviderName) + " VALUES (" + string.Join(", ", row.Select(value => "?")) + ")", row);
                }
                catch (SqliteException ex)
                {
                    errors.Add(ex.Message);
                    if (MaxErrors >= 0 && errors.Count > MaxErrors)
                    {
                        break;
                    }
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : errors.ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            CheckLogin();
            try
            {
                Query(CommandText, Params as object[]);
            }
            catch (SqliteException ex)
            {
                throw new FaultException(ex.Message);
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            company = Convert.ToString(pDataIN[0]);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
            Query("INSERT INTO SALIDAS (PROGRAMA, USUARIO, EMPRESA) VALUES (?, ?, ?)", new object[] { pStCodProg, user, company });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pArrPrograma.Select(code => (object)FirstColumn("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = ?", new object[] { code }).Select(path => path + " " + pStParams).FirstOrDefault()).ToArray();
        }
    }
}
