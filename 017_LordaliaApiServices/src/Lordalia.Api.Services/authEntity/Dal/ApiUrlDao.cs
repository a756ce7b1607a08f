using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Lordalia.Domain.Interfaces;

namespace Lordalia.Api.Services.DAO
{
    /// <summary>
    ///     The API addresses of the companies (venues) in the cloud directory database (authAPIs).
    /// </summary>
    public class ApiUrlDao : IDisposable
    {
        private bool _disposed;

        private readonly IDataFactory _context;

        public ApiUrlDao(IDataFactory context)
        {
            _context = context;
        }

        /// <summary>
        ///     The API rows of a company: apiCode, apiName, apiValue, keyValue, cmpCode, SigningKey.
        /// </summary>
        public List<DataRow> Get(int companyCode)
        {
            var cmd = _context.CreateCommand($"EXEC dbo.authAPISel {companyCode}", CommandType.Text);
            return fill(cmd, "ApiUrls").Rows.Cast<DataRow>().ToList();
        }

        /// <summary>
        ///     Adds an API row to a company. One row, column [output]: 1 = saved.
        /// </summary>
        public List<DataRow> Insert(int companyCode, string apiName, string apiValue)
        {
            var cmd = _context.CreateCommand("EXEC dbo.authAPIInsert @cmpCode,@apiName,@apiValue", CommandType.Text);
            AddParameter(cmd, "@cmpCode", companyCode);
            AddParameter(cmd, "@apiName", apiName ?? string.Empty);
            AddParameter(cmd, "@apiValue", apiValue ?? string.Empty);
            return fill(cmd, "ApiUrls").Rows.Cast<DataRow>().ToList();
        }

        /// <summary>
        ///     Changes the address of a company's API row. One row, column [output]: 1 = saved.
        /// </summary>
        public DataTable Update(int companyCode, string apiName, string apiValue)
        {
            var cmd = _context.CreateCommand("EXEC dbo.authAPIUpdate @cmpCode,@apiName,@apiValue", CommandType.Text);
            AddParameter(cmd, "@cmpCode", companyCode);
            AddParameter(cmd, "@apiName", apiName ?? string.Empty);
            AddParameter(cmd, "@apiValue", apiValue ?? string.Empty);
            return fill(cmd, "ApiUrls");
        }

        /// <summary>
        ///     Removes a company's API row. One row, column [output]: 1 = deleted.
        /// </summary>
        public DataTable Delete(int companyCode, string apiName)
        {
            var cmd = _context.CreateCommand("EXEC dbo.authAPIDelete @cmpCode,@apiName", CommandType.Text);
            AddParameter(cmd, "@cmpCode", companyCode);
            AddParameter(cmd, "@apiName", apiName ?? string.Empty);
            return fill(cmd, "ApiUrls");
        }

        /// <summary>
        ///     Stores the signing key of a company; an existing key is only replaced when overwrite is set.
        ///     One row, column [output]: 1 = saved, 0 = a key exists and was kept.
        /// </summary>
        public DataTable UpdateSigningKey(int companyCode, string signingKey, bool overwrite)
        {
            var cmd = _context.CreateCommand("EXEC dbo.authAPISigningKeyUpdate @cmpCode,@SigningKey,@Overwrite", CommandType.Text);
            AddParameter(cmd, "@cmpCode", companyCode);
            AddParameter(cmd, "@SigningKey", signingKey ?? string.Empty);
            AddParameter(cmd, "@Overwrite", overwrite ? 1 : 0);
            return fill(cmd, "ApiUrls");
        }

        private DataTable fill(IDbCommand cmd, string tableName)
        {
            DbDataAdapter da = _context.CreateAdapter(cmd);
            var dt = new DataTable(tableName);
            da.Fill(dt);
            return dt;
        }

        private static void AddParameter(IDbCommand cmd, string name, object value)
        {
            var parameter = cmd.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            cmd.Parameters.Add(parameter);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
