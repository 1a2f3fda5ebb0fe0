// Stand-in for the application server's IKNmIncolWCF service: one instance per session, data kept in
// SQLite. It prints one line per call: the operation, the session's user and company, and the inputs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmIncolBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KNmIncolWCFStub
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    class KNmIncolWCF : IKNmIncolWCF
    {
        public static string Password;
        public static string ConnectionString;

        private string user;
        private string company;

        /// <summary>Runs sql with values bound to its ? marks, in order; returns each row, DBNull as null.</summary>
        public static List<object[]> Query(string sql, object[] values)
        {
            using (SqliteConnection connection = new SqliteConnection(ConnectionString))
            using (SqliteCommand command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = sql;
                foreach (object value in values)
                {
                    command.Parameters.Add(new SqliteParameter { Value = value });
                }
                List<object[]> rows = new List<object[]>();
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                    }
                }
                return rows;
            }
        }

        private static string Table(string provider)
        {
            return "\"" + provider.Replace("\"", "\"\"") + "\"";
        }

        private static object[] Columns(string provider)
        {
            return Query("SELECT name FROM pragma_table_info(?)", new object[] { provider }).Select(r => r[0]).ToArray();
        }

        private static object[] RowsWhereFirstColumn(string provider, object key)
        {
            string sql = "SELECT * FROM " + Table(provider) + " WHERE " + Table((string)Columns(provider)[0]) + " = ?";
            return Query(sql, new[] { key }).ToArray<object>();
        }

        private static string Show(object value)
        {
            object[] array = value as object[];
            return array != null ? "{" + string.Join(", ", array.Select(Show)) + "}" : value == null ? "null" : value.ToString();
        }

        private void Log(string operation, params object[] inputs)
        {
            Console.WriteLine(operation + " [" + user + "/" + company + "] " + string.Join(" ", inputs.Select(Show)));
        }

        /// <summary>Logs the call and refuses it when the session has not logged in.</summary>
        private void Call(string operation, params object[] inputs)
        {
            Log(operation, inputs);
            if (user == null)
            {
                throw new InvalidOperationException(operation + ": the session has not logged in");
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            object loginUser = pDataIN.Length > 0 ? pDataIN[0] : null;
            Log("ProgramLogin", loginUser);
            if (string.IsNullOrEmpty(loginUser as string))
            {
                pDataOUT = new object[0];
                pStError = "Login refused: no user given";
                return 1;
            }
            if (pDataIN.Length < 2 || !Password.Equals(pDataIN[1]))
            {
                pDataOUT = new object[0];
                pStError = "Login refused: wrong password for " + loginUser;
                return 1;
            }
            user = (string)loginUser;
            pDataOUT = new object[] { user, OperationContext.Current.SessionId };
            pStError = "";
            return 0;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL", pDataIN);
            try
            {
                pDataOUT = Query((string)pDataIN[0], pDataIN.Skip(1).ToArray()).ToArray<object>();
                pStError = "";
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return 1;
            }
        }

        /// <summary>
        /// The table names joined by commas: the contract gives this operation no known type for
        /// object[], so its result must be a plain value.
        /// </summary>
        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            return string.Join(",", Query("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", new object[0]).Select(r => r[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Call("AS_GetParams", ProviderName, OwnerData);
            return Columns(ProviderName);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            string sql = CommandText == "" ? "SELECT * FROM " + Table(ProviderName) : CommandText;
            List<object[]> rows = Query(sql, Params);
            object[] records = (Count == -1 ? rows : rows.Take(Count)).ToArray<object>();
            RecsOut = records.Length;
            return records;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            Query(CommandText, Params as object[] ?? new[] { Params });
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            List<object> errors = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                try
                {
                    Query("INSERT INTO " + Table(ProviderName) + " VALUES (" + string.Join(", ", row.Select(v => "?")) + ")", row);
                }
                catch (SqliteException e)
                {
                    errors.Add(e.Message);
                    if (MaxErrors >= 0 && errors.Count > MaxErrors)
                    {
                        break;
                    }
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : errors.ToArray();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Call("AS_DataRequest", ProviderName, Data);
            return RowsWhereFirstColumn(ProviderName, Data[0]);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Call("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            object[] row = Row as object[];
            return RowsWhereFirstColumn(ProviderName, row != null ? row[0] : Row).FirstOrDefault();
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", pDataIN);
            company = Show(pDataIN[0]);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(code => Query("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = ?", new[] { code })
                .Select(r => r[0]).FirstOrDefault() ?? "").ToArray();
        }
    }
}
