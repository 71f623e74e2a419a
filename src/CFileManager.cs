/*
 * Moves files between a TEMP folder, per-server vault folders and an upgrade folder listed in
 * NUCLEUS_FILE_VERSION. GetTempFilePath picks a temp name, MoveFileToVault copies a temp file into
 * the vault as "<id>_<name>" and records it in FILE_INDEX, and MoveFileFromVaultToTemp rebuilds
 * that same name to copy it back out. CleanupTempFile deletes a temp copy. Before any copy, every
 * built file path is checked with IsInsideFolder. Most methods return 1 or -1 and append messages
 * and stack traces to the caller's error list instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Data;
using WrenchSrvShared;
namespace WrenchBizLogic
{
    public class CFileManager
    {
        /// <summary>
        /// Session object passed in by reference: GetClientFileDetails queries through its oDBM,
        /// and each CFrameWork created here gets it.
        /// </summary>
        private CBaton oBaton;
        public CFileManager(ref CBaton roBaton)
        {
            this.oBaton = roBaton;
        }

        /// <summary>
        /// The base is resolved to a full path with exactly one trailing separator, so base
        /// "C:\Vault" matches "C:\Vault\x" but not "C:\Vault2\x". An empty base resolves to the
        /// current directory. A path such as "C:\Vault\..\x.txt" resolves to "C:\x.txt" and returns
        /// false. The base folder itself also returns false, because its full path lacks the
        /// trailing separator.
        /// </summary>
        private static bool IsInsideFolder(string sBasePath, string sPath)
        {
            string lsBase = Path.GetFullPath(string.IsNullOrEmpty(sBasePath) ? "." : sBasePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string lsFull = Path.GetFullPath(sPath);
            return lsFull.StartsWith(lsBase, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// MoveFileToVault
        /// CheckIn File to the vault of specified server
        /// </summary>
        /// <param name="iServerId">Integer : ServerID</param>
        /// <param name="sTempFilePath">String : Temporary File Path from the Client</param>
        /// <param name="sSourceFileName">String : Source File Path from the Client</param>
        /// <param name="iFileId">Integer : File Id of the File been Added</param>
        /// <param name="rlError">String(Out) : Error Values</param>
        /// <returns>Integer : returns 1 fpr Success and -1 for Failure</returns>
        public int MoveFileToVault(int iServerId, string sTempFilePath, string sSourceFileName, ref int iFileId, ref List<string> rlError)
        {
            int liRetVal = -1;
            CTools loTools = null;
            string lsSQL;
            string lsFileName = string.Empty;
            CDBManager loDBM = null;
            CFrameWork loCFW = null;
            string lsServerDesc = string.Empty;
            string lsServerVaultPath = string.Empty;
            string lsNewFilePath = string.Empty;

            try
            {
                // If the temp file is missing, nothing is looked up, copied or inserted, and -1 is
                // returned with one message.
                if (File.Exists(sTempFilePath))
                {
                    loCFW = new CFrameWork(ref this.oBaton);
                    // Only the vault path is kept; the name and both URL outputs are all written
                    // into the same unused variable.
                    loCFW.GetServerDetails(iServerId, ref lsServerDesc, ref lsServerDesc, ref lsServerDesc, ref lsServerVaultPath, ref rlError);
                    // GetServerDetails adds a trailing backslash to the vault path. Trimming it
                    // gives Path.Combine and IsInsideFolder a bare folder path.
                    lsServerVaultPath = lsServerVaultPath.TrimEnd(new char[] { '\\' });

                    if (!Directory.Exists(lsServerVaultPath))
                    {
                        Directory.CreateDirectory(lsServerVaultPath);
                    }

                    loTools = new CTools();
                    //Generate Next FileId
                    iFileId = loTools.GetNextID("NEXT_FILE_ID");

                    //Build FileName
                    lsFileName = iFileId + "_" + sSourceFileName;
                    //Build File Path
                    lsNewFilePath = Path.Combine(lsServerVaultPath, lsFileName);
                    // Rejects names whose combined path resolves outside the vault, for example
                    // through ".." segments. The ID was taken just before this check, so a
                    // rejected name still uses up an ID and leaves it in iFileId.
                    if (!IsInsideFolder(lsServerVaultPath, lsNewFilePath))
                    {
                        throw new ArgumentException("Invalid file name", "sSourceFileName");
                    }
                    //Copy the temprary File to Vault Folder
                    File.Copy(sTempFilePath, lsNewFilePath);

                    // File.Copy above does not overwrite, so an existing vault file with the same
                    // id-prefixed name throws before any row is written.
                    loDBM = new CDBManager();

                    // Single quotes in the path are doubled for the SQL literal. The copy happens
                    // first, so a failed insert leaves the copied file in the vault with no
                    // FILE_INDEX row, and the method returns -1.
                    lsSQL = "INSERT INTO FILE_INDEX(FILE_ID, VAULT_PATH, SERVER_ID, IS_ENCRYPTED) VALUES(" + iFileId + ",'" + lsNewFilePath.Replace("'", "''") + "'," + iServerId + ",0)";
                    loDBM.ExecuteSQL(lsSQL);

                    liRetVal = 1;
                }
                else
                {
                    rlError.Add("Unable to move the file to vault. Temporary File could not be found!");
                }
            }
            catch (Exception ex)
            {
                // The stack trace entry carries a "<STACKTRACE>" prefix so it can be told apart
                // from the message entry.
                rlError.Add(ex.Message);
                rlError.Add("<STACKTRACE>" + ex.StackTrace.ToString());
            }
            finally
            {
                loTools = null;
                loDBM = null;
                loCFW = null;
            }
            return liRetVal;
        }

        /// <summary>
        /// Rebuilds the vault file name as "&lt;iFileId&gt;_&lt;sSourceFileName&gt;", exactly as
        /// MoveFileToVault builds it. Both values must therefore match those used at check-in, or
        /// the file is not found.
        /// </summary>
        public int MoveFileFromVaultToTemp(int iServerId, string sSourceFileName, string sTempFilePath, int iFileId, ref List<string> rlError)
        {
            int liRetVal = -1;
            string lsFileName = string.Empty;
            CFrameWork loCFW = null;
            string lsServerDesc = string.Empty;
            string lsServerVaultPath = string.Empty;
            string lsNewFilePath = string.Empty;

            try
            {
                loCFW = new CFrameWork(ref this.oBaton);
                loCFW.GetServerDetails(iServerId, ref lsServerDesc, ref lsServerDesc, ref lsServerDesc, ref lsServerVaultPath, ref rlError);
                lsServerVaultPath = lsServerVaultPath.TrimEnd(new char[] { '\\' });



                //Build FileName
                lsFileName = iFileId + "_" + sSourceFileName;
                //Build File Path
                lsNewFilePath = Path.Combine(lsServerVaultPath, lsFileName);
                if (!IsInsideFolder(lsServerVaultPath, lsNewFilePath))
                {
                    throw new ArgumentException("Invalid file name", "sSourceFileName");
                }

                if (File.Exists(lsNewFilePath))
                {
                    // Does not overwrite. If sTempFilePath already exists, this throws and the
                    // method returns -1.
                    File.Copy(lsNewFilePath, sTempFilePath);

                    liRetVal = 1;
                }
                else
                {
                    rlError.Add("Unable to move the file to vault. Temporary File could not be found!");
                }
            }
            catch (Exception ex)
            {
                rlError.Add(ex.Message);
                rlError.Add("<STACKTRACE>" + ex.StackTrace.ToString());
            }
            finally
            {
                loCFW = null;
            }
            return liRetVal;
        }

        /// <summary>
        /// Finds the UPGRADE_PATH for the row whose FILE_NAME matches the trimmed name, then copies
        /// that folder's file to sTempFilePath.
        /// </summary>
        public int MoveClientFileFromVaultToTemp(string sSourceFileName, string sTempFilePath, ref List<string> rlError)
        {

            int liRetVal = -1;
            string lsFilePath = string.Empty;
            string filePath = string.Empty;
            DataSet dsFileDetails = new DataSet();

            try
            {
                if (GetClientFileDetails(ref dsFileDetails) == CEnum.ReturnCode.SUCCESS)
                {
                    // Quotes are doubled for the DataTable.Select filter. If no row matches,
                    // indexing [0] throws and the catch returns -1.
                    DataRow[] lodrAddress = dsFileDetails.Tables[0].Select("FILE_NAME='" + sSourceFileName.Trim().Replace("'", "''") + "'");
                    lsFilePath = lodrAddress[0]["UPGRADE_PATH"].ToString();
                    
                }
                // If GetClientFileDetails returns FAILED, lsFilePath stays empty, and
                // IsInsideFolder then treats the current directory as the base. The lookup uses
                // the trimmed name, but the path below combines the untrimmed one.
                lsFilePath =  lsFilePath.TrimEnd(new char[] { '\\' });

                //Build FilePath
                filePath = Path.Combine(lsFilePath, sSourceFileName);
                if (!IsInsideFolder(lsFilePath, filePath))
                {
                    throw new ArgumentException("Invalid file name", "sSourceFileName");
                }

                if (File.Exists(filePath))
                {
                    File.Copy(filePath, sTempFilePath);

                    liRetVal = 1;
                }
                else
                {
                    rlError.Add("Unable to move the file to vault. Temporary File could not be found!");
                }
            }
            catch (Exception ex)
            {
                rlError.Add(ex.Message);
                rlError.Add("<STACKTRACE>" + ex.StackTrace.ToString());
            }
            return liRetVal;
        }

        /// <summary>
        /// Returns SUCCESS only when the first table holds at least one row. It has no catch, so an
        /// exception from GetData reaches the caller.
        /// </summary>
        public CEnum.ReturnCode GetClientFileDetails(ref DataSet dsFileDetails)
        {
            CEnum.ReturnCode liRetVal = CEnum.ReturnCode.FAILED;
            StringBuilder lsbSQL;
            string lsMsg = string.Empty;

            try
            {
                lsbSQL = new StringBuilder();
                lsbSQL.Append("SELECT * FROM NUCLEUS_FILE_VERSION");

                dsFileDetails = oBaton.oDBM.GetData(lsbSQL.ToString());
                if (dsFileDetails != null && dsFileDetails.Tables.Count > 0 && dsFileDetails.Tables[0].Rows.Count > 0)
                {
                    liRetVal = CEnum.ReturnCode.SUCCESS;
                }
            }
            finally
            {
                lsbSQL = null;
            }            
            return liRetVal;
        }

        /// <summary>
        /// For viDirection below 2, rsTempFilePath receives a relative path
        /// "TEMP\T_&lt;j&gt;_&lt;name&gt;" and rsBasePath is unchanged. For any other value,
        /// rsBasePath becomes "&lt;base&gt;\TEMP" and rsTempFilePath an absolute path.
        /// </summary>
        public int GetTempFilePath(int viDirection, string sSourceFileName, ref string rsBasePath, ref string rsTempFilePath, ref List<string> rlError)
        {
            int j;
            int liRetVal = -1;

            try
            {
                // Both branches write under TEMP, so the folder is created first.
                if (!Directory.Exists(Path.Combine(rsBasePath, "TEMP")))
                {
                    Directory.CreateDirectory(Path.Combine(rsBasePath, "TEMP"));
                }
                if (viDirection < 2)
                {
                    // Tries j = 0 to 99 and keeps the first name not already on disk. If T_0_a.doc
                    // and T_1_a.doc exist, the result is TEMP\T_2_a.doc. After 100 taken names, -1
                    // is returned and rsTempFilePath keeps the T_99 name.
                    for (j = 0; j < 100; j++)
                    {
                        rsTempFilePath = Path.Combine("TEMP", "T_" + j.ToString().Trim() + "_" + sSourceFileName);
                        // The check runs on every attempt, so a name that escapes TEMP throws on
                        // the first one.
                        if (!IsInsideFolder(Path.Combine(rsBasePath, "TEMP"), Path.Combine(rsBasePath, rsTempFilePath)))
                        {
                            throw new ArgumentException("Invalid file name", "sSourceFileName");
                        }
                        if (!File.Exists(Path.Combine(rsBasePath, rsTempFilePath)))
                        {
                            liRetVal = 1;
                            break;
                        }
                    }

                    if (liRetVal != 1)
                    {
                        rlError.Add("Unable to Genenerate Temporary File Path. Please cleanup the Temporary Folder");
                    }
                }
                else
                {
                    rsBasePath = Path.Combine(rsBasePath, "TEMP");
                    // The name uses a 12-hour timestamp with no AM/PM marker, plus a random file
                    // name and ".txt". The file's existence is not checked here.
                    rsTempFilePath = Path.Combine(rsBasePath, DateTime.Now.ToString("yy_MMM_dd_hhmmss_") + Path.GetRandomFileName() + ".txt");
                    liRetVal = 1;
                }

            }
            catch (Exception ex)
            {
                rlError.Add(ex.Message);
                rlError.Add("<STACKTRACE>" + ex.StackTrace.ToString());
            }
            return liRetVal;
        }

        /// <summary>
        /// Sends both queries in one GetData call. Table 0 holds the user's upload mode and table 1
        /// the system chunk size. A missing user row or a non-numeric value throws before either
        /// output is set, and -1 is returned.
        /// </summary>
        public int GetUploadDetails(string sLoginName, ref int iUploadMode, ref int iChunkSize, ref List<string> rlError)
        {
            string[] lsaSQL = new string[2];
            CDBManager loDBM = new CDBManager();
            DataSet lodsUploadDetails;
            int liRetval = -1;

            try
            {
                lsaSQL[0] = "SELECT FILE_UPLOAD_MODE FROM USER_MSTR WHERE LOGIN_NAME = '" + (sLoginName ?? string.Empty).Replace("'", "''") + "'";
                lsaSQL[1] = "SELECT FILE_CHUNK_SIZE FROM SYS_CONFIG";
                lodsUploadDetails = loDBM.GetData(lsaSQL);

                iUploadMode = Int32.Parse(lodsUploadDetails.Tables[0].Rows[0]["FILE_UPLOAD_MODE"].ToString());
                iChunkSize = Int32.Parse(lodsUploadDetails.Tables[1].Rows[0]["FILE_CHUNK_SIZE"].ToString());
                liRetval = 1;
            }
            catch (Exception ex)
            {
                rlError.Add(ex.Message);
                rlError.Add("<STACKTRACE>" + ex.StackTrace.ToString());
                rlError.Add("<DATA>" + ex.Data.ToString());
            }
            finally
            {
                loDBM = null;
                lodsUploadDetails = null;
                lsaSQL = null;
            }

            return liRetval;
        }

        /// <summary>
        /// A file that is already gone counts as success. Only a failing delete returns -1.
        /// </summary>
        internal int CleanupTempFile(string sTempFilePath, ref List<string> rlError)
        {
            int liRetVal = -1;
            try
            {
                if (File.Exists(sTempFilePath))
                {
                    File.Delete(sTempFilePath);
                }
                liRetVal = 1;
            }
            catch (Exception ex)
            {
                rlError.Add("Unable to Clean temporary files used for Add operation");
                rlError.Add(ex.Message);
                rlError.Add("<STACKTRACE>" + ex.StackTrace.ToString());
            }
            return liRetVal;
        }
    }
}
