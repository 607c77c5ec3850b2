// Plays the COM client's part: creates KGnHival and uses it only through IKGnHival and IAppServer.
// Client.exe HOST PORT USER PASSWORD
using System;
using System.Linq;
using KGnHivalBD;

namespace Client
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // One object serves both interfaces, and the two variables only choose which members
            // are visible, as a COM client would see them.
            KGnHival hival = new KGnHival();
            IKGnHival kgn = hival;
            Midas.IAppServer appServer = hival;

            // The server address must be set before ProgramLogin, which takes user and password as
            // a two-element array.
            kgn.Set_Appserver(args[0], args[1]);
            object login;
            string error;
            int result = kgn.ProgramLogin(new object[] { args[2], args[3] }, out login, out error);
            // A result of 0 means success, with login holding the returned data; otherwise error
            // holds the server's text.
            Console.WriteLine("ProgramLogin: " + result + " " + (result == 0 ? Show(login) : error));
            if (result == 0)
            {
                Console.WriteLine("BuscarFechaServidor: " + kgn.BuscarFechaServidor());
                object rows;
                // Both calls run before error is read, so the printed text belongs to the INSERT.
                // INSERT OR REPLACE lets the example run again without a primary-key clash.
                Console.WriteLine("EjecutarSQL: " + kgn.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS CIUDADES (CODIGO PRIMARY KEY, NOMBRE)" }, out rows, out error)
                    + " " + kgn.EjecutarSQL(new object[] { "INSERT OR REPLACE INTO CIUDADES VALUES (?, ?), (?, ?)", 1, "Bogota", 2, "Cali" }, out rows, out error) + " " + error);
                Console.WriteLine("AS_GetProviderNames: " + appServer.AS_GetProviderNames());
                int count;
                object parameters = DBNull.Value, ownerData = null;
                // count receives the number of rows that came back.
                object records = appServer.AS_GetRecords("CIUDADES", -1, out count, 0, "", ref parameters, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + count + " " + Show(records));
            }
            // Runs whether or not the login succeeded.
            hival.Dispose();
        }

        /// <summary>
        /// Recurses into nested object[] so that rows print as {{1, Bogota}, {2, Cali}}; a null
        /// value prints as an empty string.
        /// </summary>
        private static string Show(object value)
        {
            object[] array = value as object[];
            return array == null ? Convert.ToString(value) : "{" + string.Join(", ", array.Select(Show)) + "}";
        }
    }
}
