using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;

namespace WrenchSrvShared
{
    /// <summary>
    /// Helpers shared by the server and its business logic
    /// </summary>
    public class CTools
    {
        #region Public
        /// <summary>
        /// Makes a text safe to embed in a quoted SQL literal by doubling its single quotes
        /// </summary>
        /// <param name="vsInput">Text to embed</param>
        /// <returns>The text with every ' doubled</returns>
        public static string CompileSQL(string vsInput)
        {
            return vsInput.Replace("'", "''");
        }

        /// <summary>
        /// Compresses a data set, with its schema, to bytes
        /// </summary>
        /// <param name="vdsData">Data set to compress</param>
        /// <returns>GZip-compressed XML of the data set and its schema</returns>
        public byte[] ZipDataSet(DataSet vdsData)
        {
            using (MemoryStream loStream = new MemoryStream())
            {
                using (GZipStream loZip = new GZipStream(loStream, CompressionMode.Compress))
                {
                    vdsData.WriteXml(loZip, XmlWriteMode.WriteSchema);
                }
                return loStream.ToArray();
            }
        }

        /// <summary>
        /// Reads back a data set compressed by ZipDataSet
        /// </summary>
        /// <param name="vbData">Compressed bytes</param>
        /// <param name="rdsData">Receives the data set</param>
        public void UnzipToDataSet(byte[] vbData, ref DataSet rdsData)
        {
            rdsData = new DataSet();
            using (MemoryStream loStream = new MemoryStream(vbData))
            using (GZipStream loZip = new GZipStream(loStream, CompressionMode.Decompress))
            {
                rdsData.ReadXml(loZip, XmlReadMode.ReadSchema);
            }
        }

        /// <summary>
        /// Folder of the running program
        /// </summary>
        public string GetAppPath()
        {
            return AppContext.BaseDirectory;
        }

        /// <summary>
        /// Physical addresses of the machine's network adapters, comma separated
        /// </summary>
        public string GetMachineIDs()
        {
            return string.Join(",", NetworkInterface.GetAllNetworkInterfaces()
                .Select(loAdapter => loAdapter.GetPhysicalAddress().ToString())
                .Where(lsAddress => lsAddress.Length > 0));
        }

        /// <summary>
        /// Issues the next value of a counter column of SYS_CONFIG and moves the counter on by one,
        /// in one transaction
        /// </summary>
        /// <param name="sCounterName">Counter column, such as NEXT_FILE_ID</param>
        /// <returns>The value issued</returns>
        public int GetNextID(string sCounterName)
        {
            int liId;
            if (string.IsNullOrEmpty(sCounterName) || !sCounterName.All(lc => char.IsLetterOrDigit(lc) || lc == '_'))
            {
                throw new ArgumentException("Invalid counter name", "sCounterName");
            }
            CDBManager loDBM = new CDBManager();
            try
            {
                using (DbConnection loConnection = loDBM.OpenConnection())
                using (DbTransaction loTransaction = loConnection.BeginTransaction())
                {
                    DbCommand loCommand = loConnection.CreateCommand();
                    loCommand.Transaction = loTransaction;
                    loCommand.CommandText = "SELECT " + sCounterName + " FROM SYS_CONFIG";
                    liId = Convert.ToInt32(loCommand.ExecuteScalar());

                    loCommand.CommandText = "UPDATE SYS_CONFIG SET " + sCounterName + " = @NEXT_ID WHERE " + sCounterName + " = @ID";
                    DbParameter loParameter = loCommand.CreateParameter();
                    loParameter.ParameterName = "@NEXT_ID";
                    loParameter.Value = liId + 1;
                    loCommand.Parameters.Add(loParameter);
                    loParameter = loCommand.CreateParameter();
                    loParameter.ParameterName = "@ID";
                    loParameter.Value = liId;
                    loCommand.Parameters.Add(loParameter);
                    if (loCommand.ExecuteNonQuery() != 1)
                    {
                        throw new InvalidOperationException("The counter " + sCounterName + " could not be moved on.");
                    }
                    loTransaction.Commit();
                }
            }
            finally
            {
                loDBM = null;
            }
            return liId;
        }
        #endregion
    }
}
