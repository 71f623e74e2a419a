/*
 * Sends mails for a business object by running one MT_SEND_MAIL call per recipient, and expands
 * document attachments according to their specter file settings. The public SendMail validates the
 * object type and the TO/CC/ATTACHMENTS dataset, then, for operation 12, passes the attachments to
 * GetSpecterFileDetails, which uses GetDocumentType and Get_SpecterFileConfiguration to build an
 * expanded attachment list; only whether that list has rows reaches the stored procedure. Failures
 * on single recipients are written back into the caller's TO and CC rows instead of stopping the
 * loop. CreateMailDatasetTemplate builds the dataset shape the checks expect.
 */
namespace WrenchBizLogic
{
    using System;
    using System.Data;
    using WrenchSrvShared;

    public class cMailManagement
    {
        /// <summary>
        /// Used by Get_SpecterFileConfiguration and GetDocumentType for their batched queries; the
        /// private SendMail makes its own CDBManager instead of this one.
        /// </summary>
        private CDBManager oDBManager = new CDBManager();

        #region Constructor

        public cMailManagement()
        {
        }
        
        #endregion
        

        #region ALL PUBLIC METHODS

        /// <summary>
        /// Sends mail to the concerned parties depending on the Object type and Object ID
        /// </summary>
        /// <param name="From"> Mail from</param>
        /// <param name="oDsMailInfo">details of the parties involved; contains 3 tables: To, CC, Attachments</param>
        /// <param name="Subject">Subject of the attached mail</param>
        /// <param name="Message">Message of the attached mail</param>
        /// <param name="Priority">Mail's priority</param>
        /// <param name="ObjectType">Type of Object</param>
        /// <param name="ObjectID">Id of the object to be sent</param>
        /// <param name="iOperationId">Operation the mail is sent for</param>
        /// <returns>returns void</returns>
        public void SendMail(string From, DataSet oDsMailInfo, string Subject, string Message,  int Priority, string ObjectType, int ObjectID, int iOperationId)
        {
            int iObjectType;
            // Attachment flag handed to MT_SEND_MAIL: 1 when the expanded attachment list has
            // rows, otherwise -1.
            int iHaveAttachemnt = -1;

            // Validate
            if (ObjectType.ToString().Trim().Equals(string.Empty) || ObjectID <= 0)
            {
                throw (new Exception("You cant send a mail without its id and type"));
            }

            // Maps either a text code or a numeric string to the integer object type passed to the
            // stored procedure; for example "DOC" gives 7, while "Transmittal" and "8" both give
            // 8. Some values are reachable one way only: 5 and 11 only as "5" and "11", and 7, 9
            // and 10 only through "DOC", "PrintManager" and "ScanManager".
            switch (ObjectType)
            {
                case "DOC": iObjectType = 7;
                    break;
                case "TSK": iObjectType = 2;
                    break;
                case "DCR": iObjectType = 3;
                    break;
                case "DCN": iObjectType = 4;
                    break;
                case "MOM": iObjectType = 6;
                    break;
                case "ORD": iObjectType = 1;
                    break;
                case "Transmittal": iObjectType = 8;
                    break;
                case "PrintManager": iObjectType = 9;
                    break;
                case "ScanManager": iObjectType = 10;
                    break;
                case "FO": iObjectType = 15;
                    break;
                case "1": iObjectType = 1;//Order
                    break;
                case "2": iObjectType = 2;//Task
                    break;
                case "3": iObjectType = 3;//DCR
                    break;
                case "4": iObjectType = 4;//DCN
                    break;
                case "5": iObjectType = 5;//DPR
                    break;
                case "6": iObjectType = 6;//MOM
                    break;
                case "11": iObjectType = 11;//PMT
                    break;
                case "8": iObjectType = 8;//TRA
                    break;
                case "15": iObjectType = 15;//Fo
                    break;

                // Matching is exact and case-sensitive, so "doc", "7" or "9" end up here and
                // throw.
                default: throw (new Exception("Invalid Object Type..."));

            }

            // An empty sender is refused here; the private SendMail checks it again together with
            // the recipient.
            if (From == "")
            {
                throw (new Exception("Invalid Arguments..."));
            }

            // Throws when a table, a required column or every recipient is missing, so structural
            // problems stop the call before any mail is sent.
            CheckMailInfoDatasetStructure(ref oDsMailInfo);

            #region Get specter file details
            // Works on a copy of the caller's ATTACHMENTS table with an extra ROW_STATUS text
            // column, so GetSpecterFileDetails can mark rows without altering oDsMailInfo.
            DataSet odsTempSpecDoc = new DataSet();
            odsTempSpecDoc.Tables.Add(oDsMailInfo.Tables["ATTACHMENTS"].Copy());
            odsTempSpecDoc.AcceptChanges();
            DataColumn oOperationColumn = new DataColumn("ROW_STATUS");
            oOperationColumn.DataType = System.Type.GetType("System.String");
            odsTempSpecDoc.Tables["ATTACHMENTS"].Columns.Add(oOperationColumn);
            odsTempSpecDoc.AcceptChanges();

            // Empty IDOC_ID/REVISION_NO table that GetSpecterFileDetails fills with the expanded
            // attachment list: the documents themselves, their specter files at revision 0, or
            // both.
            DataSet odsDocSpec = new DataSet();
            DataTable odsDocSpecTable = new DataTable("ATTACHMENTS");
            DataColumn oColumn = new DataColumn("IDOC_ID");
            oColumn.DataType = System.Type.GetType("System.Int32");
            odsDocSpecTable.Columns.Add(oColumn);
            oColumn = new DataColumn("REVISION_NO");
            oColumn.DataType = System.Type.GetType("System.Int32");
            odsDocSpecTable.Columns.Add(oColumn);
           odsDocSpec.Tables.Add(odsDocSpecTable);            
            
            DataSet odsSpec = new DataSet();
            // Expansion runs only for operation 12. For any other operation odsDocSpec stays empty
            // and the flag below is -1 even when the caller supplied attachments. An exception
            // raised during expansion, such as a missing specter file, leaves SendMail before any
            // recipient is mailed.
            if (iOperationId == 12)
            {
                GetSpecterFileDetails(ref odsSpec, odsTempSpecDoc, odsDocSpec);
            }

             // Only row presence matters: one attachment expanded to itself plus two specter files
             // gives three rows and a flag of 1, while zero rows gives -1.
             if (odsDocSpec == null || odsDocSpec.Tables.Count == 0 || odsDocSpec.Tables[0].Rows.Count == 0)
             {
                 iHaveAttachemnt = -1;
             }
             else
             {
                 iHaveAttachemnt = 1;
             }

            # endregion
            // Send to each user in the "To" category...
             foreach (DataRow dr in oDsMailInfo.Tables["TO"].Rows)
             {
                 try
                 {
                     SendMail(From, dr["LOGIN_NAME"].ToString(), 0, Subject, Message, iHaveAttachemnt, Priority, iObjectType, ObjectID,iOperationId);
                 }
                 catch (Exception exce)
                 {
                     // The failed row gets MAIL_STATUS -1 and the exception text; rows that were
                     // sent are left untouched, so callers find failures by this value.
                     dr["MAIL_STATUS"] = -1;
                     dr["REMARKS"] = exce.Message;

                     // Commits the marks so the rows keep their values without being reported as
                     // pending changes.
                     oDsMailInfo.Tables["TO"].AcceptChanges();
                 }
             }

             // CC recipients follow only after every TO row has been tried, using the CC flag 1
             // and the same failure marking.
             foreach (DataRow dr in oDsMailInfo.Tables["CC"].Rows)
             {
                 try
                 {
                     SendMail(From, dr["LOGIN_NAME"].ToString(), 1, Subject, Message, iHaveAttachemnt, Priority, iObjectType, ObjectID,iOperationId);

                 }
                 catch (Exception exce)
                 {
                     dr["MAIL_STATUS"] = -1;
                     dr["REMARKS"] = exce.Message;

                     oDsMailInfo.Tables["CC"].AcceptChanges();
                 }
             }
          }

        // This method is used to get the specter file configuration in the document
        public int Get_SpecterFileConfiguration(int viDocID, int viRevNo, ref DataSet oDsSpecter, ref string rsErr)
        {
            // Loads the specter settings of one document revision: it resolves the revision,
            // confirms the document exists, then returns two result tables in oDsSpecter, table 0
            // with SPECTER_DISPOSITION and DISTRIBUTION_OPTION and table 1 with associated
            // document IDs. Returns 1 on success, or -1 with the reason in rsErr.
            int retVal = -1;
            int iTotalCount = 0;
            int iDocCount = 0;
            int iDocRevCount = 0;
            string[] saSrcQuery = null;
            DataSet odsDocInfo = new DataSet();
            DataSet odsSpecterInfo = new DataSet();
            // Reset at entry so that on any failure the caller gets an empty DataSet instead of a
            // previous result.
            oDsSpecter = new DataSet();
            try
            {
                // Only an ID of 0 is rejected; other values, negative ones included, go on to the
                // queries.
                if (viDocID == 0)
                {
                    throw (new Exception("Invalid document ID"));
                }

                // -1 stands for the current revision, which is read from DOC_INFO; any other value
                // is used as given.
                if (viRevNo == -1)
                {
                    saSrcQuery = null;
                    saSrcQuery = new string[] { " SELECT REVISION_NO FROM DOC_INFO WHERE IDOC_ID = " + viDocID }; //[0]
                    odsDocInfo = oDBManager.GetData(saSrcQuery);

                    if (odsDocInfo == null)
                    {
                        throw (new Exception("Failed to retrieve document details"));
                    }
                    if (odsDocInfo.Tables.Count == 0)
                    {
                        throw (new Exception("Failed to retrieve document details"));
                    }
                    if (odsDocInfo.Tables[0].Rows.Count == 0)
                    {
                        throw (new Exception("Failed to retrieve document details"));
                    }
                    if (odsDocInfo.Tables[0].Rows[0]["REVISION_NO"].ToString().Trim().Equals(""))
                    {
                        throw (new Exception("Failed to retrieve document details"));
                    }

                    // The revision found here replaces -1 for all later queries.
                    viRevNo = Convert.ToInt32(odsDocInfo.Tables[0].Rows[0]["REVISION_NO"].ToString().Trim());
                }

                saSrcQuery = null;
                saSrcQuery = new string[2];
                odsDocInfo = null;
                odsDocInfo = new DataSet();
                // Both counts run as one batch, and the code reads the results by query order:
                // table 0 for DOC_INFO, table 1 for DOC_INFO_REV.
                saSrcQuery[0] = " SELECT COUNT(*) AS ICOUNT FROM DOC_INFO WHERE DOC_INFO.IDOC_ID = "
                    + viDocID + " AND DOC_INFO.REVISION_NO = " + viRevNo + "";
                saSrcQuery[1] = " SELECT COUNT(*) AS ICOUNT FROM DOC_INFO_REV WHERE DOC_INFO_REV.IDOC_ID = "
                    + viDocID + " AND DOC_INFO_REV.REVISION_NO = " + viRevNo + "";
                odsDocInfo = oDBManager.GetData(saSrcQuery);
                if (odsDocInfo == null)
                {
                    throw (new Exception("Failed to retrieve document details"));
                }
                if (odsDocInfo.Tables.Count == 0)
                {
                    throw (new Exception("Failed to retrieve document details"));
                }
                if (odsDocInfo.Tables[0].Rows.Count == 0)
                {
                    throw (new Exception("Failed to retrieve document details"));
                }
                if (odsDocInfo.Tables[1].Rows.Count == 0)
                {
                    throw (new Exception("Failed to retrieve document details"));
                }
                if (odsDocInfo.Tables[0].Rows[0]["ICOUNT"].ToString().Trim().Equals(""))
                {
                    throw (new Exception("Failed to retrieve document details"));
                }
                if (odsDocInfo.Tables[1].Rows.Count == 0)
                {
                    throw (new Exception("Failed to retrieve document details"));
                }
                if (odsDocInfo.Tables[1].Rows[0]["ICOUNT"].ToString().Trim().Equals(""))
                {
                    throw (new Exception("Failed to retrive document details"));
                }
                iDocCount = Convert.ToInt32(odsDocInfo.Tables[0].Rows[0]["ICOUNT"].ToString().Trim());
                iDocRevCount = Convert.ToInt32(odsDocInfo.Tables[1].Rows[0]["ICOUNT"].ToString().Trim());
                // The revision counts as existing if it appears in either table; for example 0 in
                // DOC_INFO and 1 in DOC_INFO_REV gives 1 and continues, while 0 and 0 throws.
                iTotalCount = iDocCount + iDocRevCount;
                if (iTotalCount == 0)
                {
                    throw (new Exception("Supplied document given is not existing, " +
                        "it may be removed from 'WRENCH'"));
                }

                #region Revamped specter file structure
                saSrcQuery = null;
                saSrcQuery = new string[2];
                // Query 0 takes the disposition and distribution settings from DP_LEVEL_DOC
                // through the document's GENO_KEY; it filters on IDOC_ID only, not on the
                // revision.
                saSrcQuery[0] = " SELECT DP_LEVEL_DOC.SPECTER_DISPOSITION, " +
                    "DP_LEVEL_DOC.DISTRIBUTION_OPTION FROM DOC_INFO INNER JOIN DP_LEVEL_DOC "+
                    "ON DOC_INFO.GENO_KEY = DP_LEVEL_DOC.GENO_KEY WHERE DOC_INFO.IDOC_ID = " + viDocID + "";

                // Query 1 lists documents linked with association type 4 and link type 'DOC'.
                // Because it joins on DOC_INFO.REVISION_NO, rows come back only when viRevNo
                // matches the revision held in DOC_INFO.
                saSrcQuery[1] = " SELECT DOC_INFO_ASSO.DOC_ID_ASSO,"+
                    "DOC_INFO_ASSO.DESCRIPTION FROM DOC_INFO INNER JOIN "+
                    "DOC_INFO_ASSO ON DOC_INFO.IDOC_ID = "+
                    "DOC_INFO_ASSO.LINK_OBJECT_ID AND DOC_INFO.REVISION_NO = "+
                    "DOC_INFO_ASSO.LINK_OBJECT_REV_NO WHERE DOC_INFO_ASSO.ASSOCIATION_TYPE = "+4+" AND DOC_INFO_ASSO.LINK_OBJECT_TYPE = 'DOC' "+
                    "AND DOC_INFO.IDOC_ID = "+viDocID+" AND DOC_INFO.REVISION_NO = "+viRevNo+"";
                odsSpecterInfo = oDBManager.GetData(saSrcQuery);
                if (odsSpecterInfo == null)
                {
                    throw (new Exception("Failed to retrieve associated specter file details"));
                }
                if (odsSpecterInfo.Tables.Count == 0)
                {
                    throw (new Exception("Failed to retrieve associated specter file details"));
                }
                if (odsSpecterInfo.Tables[0].Rows.Count == 0)
                {
                    throw (new Exception("Failed to retrieve associated specter file details"));
                }
                // Both settings must be non-empty; a missing row or an empty value fails the whole
                // call, so a successful result always has a row in table 0 with both values.
                if (odsSpecterInfo.Tables[0].Rows[0]["SPECTER_DISPOSITION"].ToString().Trim().Equals(""))
                {
                    throw (new Exception("Specter file disposition is not defined"+
                        " in corresponding document genealogy"));
                }
                if (odsSpecterInfo.Tables[0].Rows[0]["DISTRIBUTION_OPTION"].ToString().Trim().Equals(""))
                {
                    throw (new Exception("Specter file distribution is not defined"+
                        " in corresponding document genealogy"));
                }
                // Every path returns a copy of both tables; table 1 may be empty, and callers
                // check its row count themselves.
                if (odsSpecterInfo.Tables[1].Rows.Count > 0)
                {
                    if (!odsSpecterInfo.Tables[1].Rows[0]["DOC_ID_ASSO"].ToString().Trim().Equals(""))
                    {
                        oDsSpecter = odsSpecterInfo.Copy();
                    }
                    else
                    {
                        oDsSpecter = odsSpecterInfo.Copy();
                    }
                }
                else
                {
                    oDsSpecter = odsSpecterInfo.Copy();
                }
                #endregion
            }
            catch (Exception Ex)
            {
                // Failures return -1 at once, leaving the empty oDsSpecter set at entry.
                rsErr = Ex.Message;
                return retVal;
            }
            retVal = 1;
            return retVal;
        }
        
        // This method is used to get the document type for the specified resource ID
        public CEnum.DocumentType GetDocumentType(int IDToBeEvaluated,
            CEnum.DocumentType eDocType)
        {
            // Checks that an ID belongs to the given kind by counting matching rows: DOC_INFO for
            // documents, DOC_INFO_FILE for user documents, and DOC_INFO_ASSO with a fixed
            // association type for the other kinds. Returns the kind passed in when exactly one
            // row matches, otherwise INVALID; it never throws.
            string[] saCamparisonString;
            DataSet odsDocInfo;
            int iDocCount = -1;
            try
            {
                string sComparisonQuery = string.Empty;
                saCamparisonString = new string[1];
                odsDocInfo = new DataSet();
                iDocCount = -1;
                // Association types used: 4 for ADDENDUM, 6 for DOC_SERIES, 1 for MAILAttachment,
                // 0 for PLOTSPECIAL. For any other eDocType no query is set and the entry stays
                // null.
                if (eDocType == CEnum.DocumentType.DOCUMENT)
                {
                    saCamparisonString[0] = " SELECT COUNT(*) AS ICOUNT FROM DOC_INFO "
                        + " WHERE IDOC_ID = " + IDToBeEvaluated;
                }
                if (eDocType == CEnum.DocumentType.ADDENDUM)
                {
                    saCamparisonString[0] = " SELECT COUNT(*) AS ICOUNT FROM DOC_INFO_ASSO "
                        + " WHERE DOC_ID_ASSO = " + IDToBeEvaluated
                        + " AND ASSOCIATION_TYPE = " + 4;
                }
                if (eDocType == CEnum.DocumentType.DOC_SERIES)
                {
                    saCamparisonString[0] = " SELECT COUNT(*) AS ICOUNT FROM DOC_INFO_ASSO "
                        + " WHERE DOC_ID_ASSO = " + IDToBeEvaluated
                        + " AND ASSOCIATION_TYPE = " + 6;
                }
                if (eDocType == CEnum.DocumentType.MAILAttachment)
                {
                    saCamparisonString[0] = " SELECT COUNT(*) AS ICOUNT FROM DOC_INFO_ASSO "
                        + " WHERE DOC_ID_ASSO = " + IDToBeEvaluated
                        + " AND ASSOCIATION_TYPE = " + 1;
                }
                if (eDocType == CEnum.DocumentType.PLOTSPECIAL)
                {
                    saCamparisonString[0] = " SELECT COUNT(*) AS ICOUNT FROM DOC_INFO_ASSO "
                        + " WHERE DOC_ID_ASSO = " + IDToBeEvaluated
                        + " AND ASSOCIATION_TYPE = " + 0;
                }
                if (eDocType == CEnum.DocumentType.USERDOCUMENT)
                {
                    saCamparisonString[0] = " SELECT COUNT(*) AS ICOUNT FROM DOC_INFO_FILE "
                        + " WHERE FILE_ID = " + IDToBeEvaluated;
                }
             
                odsDocInfo = oDBManager.GetData(saCamparisonString);
                if (odsDocInfo == null || odsDocInfo.Tables.Count == 0 || odsDocInfo.Tables[0].Rows.Count <= 0)
                {
                    throw(new Exception("Failed to get document types"));
                }
                // A non-numeric count leaves iDocCount at 0, because TryParse writes 0 on failure,
                // which leads to INVALID.
                int.TryParse(odsDocInfo.Tables[0].Rows[0]["ICOUNT"].ToString(), out iDocCount);
                // Exactly one match is required; 0 or 2 matching rows both give INVALID.
                if (iDocCount == 1)
                    return eDocType;
                return CEnum.DocumentType.INVALID;
 
            }
            catch
            {
                // Any error from the query or the checks above is reported as INVALID rather than
                // raised.
                return CEnum.DocumentType.INVALID;
            }
        }

        //This method is used to get the specter file details
        // This method is only for the specter files 
        private void GetSpecterFileDetails(ref DataSet oDsSpectre, DataSet oDsAttach, DataSet odsDocSpec)
        {
            // Builds odsDocSpec from the attachment rows of oDsAttach, one attachment at a time.
            // Each attachment that is a document has its disposition and distribution looked up,
            // and the pair of values decides whether the document, its specter files at revision
            // 0, or both are added; pairs without a branch below add nothing. oDsSpectre ends up
            // holding the configuration of the last document looked up.
            int iSpecterDisposureFlag = 0;
            int iSpecterDistributionFlag = 0;
            int iResultSpec = 0;
            string sErr = "";
            // Replaced on every call to Get_SpecterFileConfiguration, so the caller's DataSet is
            // never accumulated across attachments.
            oDsSpectre = new DataSet();

            // For the document given in the attachments find the SPECTER_DISPOSITION
            foreach (DataRow objRow in oDsAttach.Tables["ATTACHMENTS"].Rows)
            {
                // If the object is document perform the below validation
                if (GetDocumentType(Convert.ToInt32(objRow["IDOC_ID"].ToString().Trim()), CEnum.DocumentType.DOCUMENT) == CEnum.DocumentType.DOCUMENT)
                {
                    // The attachment's REVISION_NO is passed straight through, so a value of -1
                    // asks for the document's current revision.
                    iResultSpec = Get_SpecterFileConfiguration(Convert.ToInt32(objRow["IDOC_ID"].ToString().Trim()),
                        Convert.ToInt32(objRow["REVISION_NO"].ToString().Trim()), ref oDsSpectre, ref sErr);
                    if (iResultSpec == 1)
                    {

                        if (oDsSpectre != null && oDsSpectre.Tables.Count > 0 && oDsSpectre.Tables[0].Rows.Count > 0)
                        {
                            // A successful lookup always has a row in table 0 with both values
                            // set, so both flags come from this attachment; a non-numeric value
                            // throws out of SendMail.
                            iSpecterDistributionFlag = System.Convert.ToInt32(oDsSpectre.Tables[0].Rows[0]["DISTRIBUTION_OPTION"].ToString());
                            iSpecterDisposureFlag = System.Convert.ToInt32(oDsSpectre.Tables[0].Rows[0]["SPECTER_DISPOSITION"].ToString());
                        }
                        // Distribution 0 marks the source row with "U" in the ROW_STATUS column
                        // added by SendMail; this happens in addition to any branch below.
                        if (iSpecterDistributionFlag == 0)
                        {
                            objRow["ROW_STATUS"] = "U";
                        }
                        
                        // Disposition 1 with distribution 1 adds only the specter files, each at
                        // revision 0; when there are none, the attachment is skipped and nothing
                        // is added for it.
                        if ((iSpecterDisposureFlag == 1)
                            && (iSpecterDistributionFlag == 1))
                        {
                            if (oDsSpectre.Tables[1].Rows.Count == 0)
                            {
                                iResultSpec = -1;
                                continue;
                            }
                            foreach (DataRow sprRow in oDsSpectre.Tables[1].Rows)
                            {
                                int iSpecDocID = Convert.ToInt32(sprRow["DOC_ID_ASSO"].ToString()); // only specter file
                                DataRow dtRowNew = odsDocSpec.Tables["ATTACHMENTS"].NewRow();
                                dtRowNew["IDOC_ID"] = iSpecDocID;
                                dtRowNew["REVISION_NO"] = 0;
                                odsDocSpec.Tables["ATTACHMENTS"].Rows.Add(dtRowNew);
                                odsDocSpec.AcceptChanges();
                            }
                        }
                        // Disposition 0 with distribution 0 or 2 adds the document itself at its
                        // given revision.
                        if (iSpecterDisposureFlag == 0
                            && iSpecterDistributionFlag == 0)
                        {
                            DataRow dtRowNew = odsDocSpec.Tables["ATTACHMENTS"].NewRow();
                            dtRowNew["IDOC_ID"] = Convert.ToInt32(objRow["IDOC_ID"].ToString().Trim());
                            dtRowNew["REVISION_NO"] = Convert.ToInt32(objRow["REVISION_NO"].ToString().Trim());
                            odsDocSpec.Tables["ATTACHMENTS"].Rows.Add(dtRowNew);
                            odsDocSpec.AcceptChanges();
                        }
                        if (iSpecterDisposureFlag == 0
                            && iSpecterDistributionFlag == 2)
                        {
                            DataRow dtRowNew = odsDocSpec.Tables["ATTACHMENTS"].NewRow();
                            dtRowNew["IDOC_ID"] = Convert.ToInt32(objRow["IDOC_ID"].ToString().Trim());
                            dtRowNew["REVISION_NO"] = Convert.ToInt32(objRow["REVISION_NO"].ToString().Trim());
                            odsDocSpec.Tables["ATTACHMENTS"].Rows.Add(dtRowNew);
                            odsDocSpec.AcceptChanges();
                        }
                        // Disposition 1 with distribution 2 adds the document and then any specter
                        // files. Example: document 42 revision 3 with associated 50 and 51 adds
                        // (42,3), (50,0) and (51,0).
                        if (iSpecterDisposureFlag == 1
                            && iSpecterDistributionFlag == 2)
                        {
                            DataRow dtRowNew = odsDocSpec.Tables["ATTACHMENTS"].NewRow();
                            dtRowNew["IDOC_ID"] = Convert.ToInt32(objRow["IDOC_ID"].ToString().Trim());
                            dtRowNew["REVISION_NO"] = Convert.ToInt32(objRow["REVISION_NO"].ToString().Trim());
                            odsDocSpec.Tables["ATTACHMENTS"].Rows.Add(dtRowNew);
                            odsDocSpec.AcceptChanges();

                            if (oDsSpectre.Tables[1].Rows.Count > 0)
                            {
                                foreach (DataRow sprRow in oDsSpectre.Tables[1].Rows)
                                {
                                    int iSpecDocID = Convert.ToInt32(sprRow["DOC_ID_ASSO"].ToString()); // only specter file
                                    dtRowNew = odsDocSpec.Tables["ATTACHMENTS"].NewRow();
                                    dtRowNew["IDOC_ID"] = iSpecDocID;
                                    dtRowNew["REVISION_NO"] = 0;
                                    odsDocSpec.Tables["ATTACHMENTS"].Rows.Add(dtRowNew);
                                    odsDocSpec.AcceptChanges();
                                }
                            }
                        }
                        // Disposition 2 requires specter files. With distribution 2 the document
                        // is added first, then its specter files; with none, an exception ends the
                        // expansion and SendMail.
                        if (iSpecterDisposureFlag == 2
                            && (iSpecterDistributionFlag == 2))
                        {
                            DataRow dtRowNew = odsDocSpec.Tables["ATTACHMENTS"].NewRow();
                            dtRowNew["IDOC_ID"] = Convert.ToInt32(objRow["IDOC_ID"].ToString().Trim());
                            dtRowNew["REVISION_NO"] = Convert.ToInt32(objRow["REVISION_NO"].ToString().Trim());
                            odsDocSpec.Tables["ATTACHMENTS"].Rows.Add(dtRowNew);
                            odsDocSpec.AcceptChanges();

                            if (oDsSpectre.Tables[1].Rows.Count == 0)
                            {
                                iResultSpec = -1;
                                throw(new Exception("No Specter File associated with the Document"));
                            }
                            else
                            {
                                foreach (DataRow sprRow in oDsSpectre.Tables[1].Rows)
                                {
                                    int iSpecDocID = Convert.ToInt32(sprRow["DOC_ID_ASSO"].ToString()); // only specter file
                                    dtRowNew = odsDocSpec.Tables["ATTACHMENTS"].NewRow();
                                    dtRowNew["IDOC_ID"] = iSpecDocID;
                                    dtRowNew["REVISION_NO"] = 0;
                                    odsDocSpec.Tables["ATTACHMENTS"].Rows.Add(dtRowNew);
                                    odsDocSpec.AcceptChanges();
                                }
                            }
                        }
                        // Disposition 2 with distribution 0 adds only the document but still
                        // throws when no specter file is associated.
                        if (iSpecterDisposureFlag == 2
                            && (iSpecterDistributionFlag == 0))
                        {
                            DataRow dtRowNew = odsDocSpec.Tables["ATTACHMENTS"].NewRow();
                            dtRowNew["IDOC_ID"] = Convert.ToInt32(objRow["IDOC_ID"].ToString().Trim());
                            dtRowNew["REVISION_NO"] = Convert.ToInt32(objRow["REVISION_NO"].ToString().Trim());
                            odsDocSpec.Tables["ATTACHMENTS"].Rows.Add(dtRowNew);
                            odsDocSpec.AcceptChanges();
                            if (oDsSpectre.Tables[1].Rows.Count == 0)
                            {
                                iResultSpec = -1;
                                throw(new Exception("No Specter File associated with the Document"));
                            }
                        }
                        // Disposition 2 with distribution 1 adds only the specter files and throws
                        // when there are none.
                        if (iSpecterDisposureFlag == 2
                            && (iSpecterDistributionFlag == 1))
                        {
                            if (oDsSpectre.Tables[1].Rows.Count == 0)
                            {
                                iResultSpec = -1;
                                throw(new Exception("No Specter File associated with the Document"));
                            }

                            foreach (DataRow sprRow in oDsSpectre.Tables[1].Rows)
                            {
                                int iSpecDocID = Convert.ToInt32(sprRow["DOC_ID_ASSO"].ToString()); // only specter file
                                DataRow dtRowNew = odsDocSpec.Tables["ATTACHMENTS"].NewRow();
                                dtRowNew["IDOC_ID"] = iSpecDocID;
                                dtRowNew["REVISION_NO"] = 0;
                                odsDocSpec.Tables["ATTACHMENTS"].Rows.Add(dtRowNew);
                                odsDocSpec.AcceptChanges();
                            }
                        }
                    }

                    else // if the function fails to retrive the object details it adds just the object always not with the specter files
                    {
                        // When the configuration lookup fails, the document is added as given,
                        // without specter files.
                        DataRow dtRowNew = odsDocSpec.Tables["ATTACHMENTS"].NewRow();
                        dtRowNew["IDOC_ID"] = Convert.ToInt32(objRow["IDOC_ID"].ToString().Trim());
                        dtRowNew["REVISION_NO"] = Convert.ToInt32(objRow["REVISION_NO"].ToString().Trim());
                        odsDocSpec.Tables["ATTACHMENTS"].Rows.Add(dtRowNew);
                        odsDocSpec.AcceptChanges();
                    }
                }
                else
                {
                    // Attachments that are not a single DOC_INFO match are added as given, with no
                    // specter lookup.
                    DataRow dtRowNew = odsDocSpec.Tables["ATTACHMENTS"].NewRow();
                    dtRowNew["IDOC_ID"] = Convert.ToInt32(objRow["IDOC_ID"].ToString().Trim());
                    dtRowNew["REVISION_NO"] = Convert.ToInt32(objRow["REVISION_NO"].ToString().Trim());
                    odsDocSpec.Tables["ATTACHMENTS"].Rows.Add(dtRowNew);
                    odsDocSpec.AcceptChanges();
                }
            }
        }

        #endregion

        #region private Methods

        /// <summary>
        /// Checks the structure of the Mail infoDataset...
        /// The structur is given in CreateMailDatasetTemplate
        /// </summary>
        /// <param name="oDsMailInfo">The Dataset to be validated</param>
        private void CheckMailInfoDatasetStructure(ref DataSet oDsMailInfo)
        {
            // Table names are compared in upper case, so a "To" table, as built by
            // CreateMailDatasetTemplate, counts as TO. All three of TO, CC and ATTACHMENTS must be
            // present.
            int iTblNameMatch = 0;
            foreach (DataTable dt in oDsMailInfo.Tables)
            {
                if (dt.TableName.ToUpper() == "TO")
                {
                    iTblNameMatch++;
                }
                if (dt.TableName.ToUpper() == "CC")
                {
                    iTblNameMatch++;
                }
                if (dt.TableName.ToUpper() == "ATTACHMENTS")
                {
                    iTblNameMatch++;
                }
            }

            if (iTblNameMatch != 3)
            {
                throw (new Exception("Needed tables not found..."));
            }

            int iToLoginNameExists = 0;

            // Tables["TO"] finds a table named "To" because DataSet name lookup falls back to a
            // case-insensitive match. Column names here are compared case-sensitively.
            foreach (DataColumn dc in oDsMailInfo.Tables["TO"].Columns)
            {
                if (dc.ColumnName == "LOGIN_NAME")
                {
                    iToLoginNameExists = 1;
                }
            }

            if (iToLoginNameExists == 0)
            {
                throw (new Exception("LOGIN_NAME column not found in TO table..."));
            }

            int iCCLoginNameExists = 0;

            foreach (DataColumn dc in oDsMailInfo.Tables["CC"].Columns)
            {
                if (dc.ColumnName == "LOGIN_NAME")
                {
                    iCCLoginNameExists = 1;
                }
            }

            if (iCCLoginNameExists == 0)
            {
                throw (new Exception("LOGIN_NAME column not found in TO table..."));
            }

            int iAttachID_RevNoExists = 0;

            // ATTACHMENTS needs both IDOC_ID and REVISION_NO; the table itself may be empty.
            foreach (DataColumn dc in oDsMailInfo.Tables["ATTACHMENTS"].Columns)
            {
                if (dc.ColumnName == "IDOC_ID")
                {
                    iAttachID_RevNoExists++;
                }
                if (dc.ColumnName == "REVISION_NO")
                {
                    iAttachID_RevNoExists++;
                }
            }

            if (iAttachID_RevNoExists < 2)
            {
                throw (new Exception("Needed columns not found in ATTACHMENT table..."));
            }

            // At least one recipient in TO or CC is required; either table alone may be empty.
            if (oDsMailInfo.Tables["TO"].Rows.Count == 0 && oDsMailInfo.Tables["CC"].Rows.Count == 0)
            {
                throw (new Exception("No address found to send mail..."));
            }
        }

        // To send a mail to the given Id
        // Uses the stored procedure MT_SEND_MAIL
        private void SendMail(string From, string To, int CC, string Subject, string Message,
            int iHaveAttachemnt, int Priority, int ObjectType,int ObjectID, int iOperationId)
        {
            // Runs one MT_SEND_MAIL call for one recipient with its own CDBManager; any database
            // error propagates to the caller, which records it on the recipient row.
            CDBManager oDBManager = new CDBManager();
            string oQuery = string.Empty;
            if (From == "" || To == "")
            {
                throw (new Exception("Invalid Arguments..."));
            }
            // Parameter order differs from this method's: sender, recipient, message, subject,
            // object ID, object type, an empty string, 0, operation, priority, attachment flag, CC
            // flag, 0. Sender and recipient have single quotes doubled; message and subject pass
            // through CTools.CompileSQL. Example: ObjectID 42, type 7, operation 12, priority 1,
            // flag 1, CC 0 gives the tail 42,7, '' , 0 ,12,1,1,0,0.
            oQuery = "EXEC MT_SEND_MAIL '" + From.Replace("'", "''") + "', '" + To.Replace("'", "''") + "' , '"
                + CTools.CompileSQL(Message) + "', '" + CTools.CompileSQL(Subject) + "'," + ObjectID
                + "," + ObjectType + ", '' , 0 ," + iOperationId + ","+Priority+"," + iHaveAttachemnt
                +"," +CC +",0";

            // The returned DataSet is not read; only an exception signals failure.
            oDBManager.GetData(oQuery);
        }

        /// <summary>
        /// Used to create the mail info dataset format
        /// The structure is as follows
        /// Table 1: Name: TO attributes LOGIN_NAME, REMARKS, MAIL_STATUS
        /// Table 2: Name: CC attributes LOGIN_NAME, REMARKS, MAIL_STATUS
        /// Table 3: Name: ATTACHMENTS attributes IDOC_ID, REVISION_NO (Type: System.Int32)
        /// </summary>
        /// <param name="roDsMailInfo">Reference to the dataset</param>
        /// <returns>returns void</returns>
        public void CreateMailDatasetTemplate(ref DataSet roDsMailInfo)
        {
            // Builds an empty mail-info DataSet with TO, CC and ATTACHMENTS tables in that order,
            // ready for the caller to fill before calling SendMail.
            DataSet odsMailInfo = new DataSet();

            // The table is named "To" in mixed case; SendMail still finds it as "TO" through the
            // case-insensitive checks and lookups.
            DataTable dtTo = new DataTable("To");
            DataColumn oColumn = new DataColumn();
            oColumn.ColumnName = "LOGIN_NAME";
            oColumn.DataType = System.Type.GetType("System.String");
            dtTo.Columns.Add(oColumn);

            oColumn = new DataColumn();
            oColumn.ColumnName = "MAIL_STATUS";
            oColumn.DataType = System.Type.GetType("System.Int32");
            dtTo.Columns.Add(oColumn);

            oColumn = new DataColumn();
            oColumn.ColumnName = "REMARKS";
            oColumn.DataType = System.Type.GetType("System.String");
            dtTo.Columns.Add(oColumn);
            odsMailInfo.Tables.Add(dtTo);
            odsMailInfo.AcceptChanges();

            DataTable dtCC = new DataTable("CC");
            oColumn = new DataColumn();
            oColumn.ColumnName = "LOGIN_NAME";
            oColumn.DataType = System.Type.GetType("System.String");
            dtCC.Columns.Add(oColumn);

            oColumn = new DataColumn();
            oColumn.ColumnName = "MAIL_STATUS";
            oColumn.DataType = System.Type.GetType("System.Int32");
            dtCC.Columns.Add(oColumn);

            oColumn = new DataColumn();
            oColumn.ColumnName = "REMARKS";
            oColumn.DataType = System.Type.GetType("System.String");
            dtCC.Columns.Add(oColumn);

            odsMailInfo.Tables.Add(dtCC);
            odsMailInfo.AcceptChanges();


            // Both attachment columns are Int32, matching the values GetSpecterFileDetails reads
            // back with Convert.ToInt32.
            DataTable dtDocInfo = new DataTable("ATTACHMENTS");

            oColumn = new DataColumn("IDOC_ID");
            oColumn.DataType = System.Type.GetType("System.Int32");
            dtDocInfo.Columns.Add(oColumn);

            oColumn = new DataColumn("REVISION_NO");
            oColumn.DataType = System.Type.GetType("System.Int32");
            dtDocInfo.Columns.Add(oColumn);

            odsMailInfo.Tables.Add(dtDocInfo);
            odsMailInfo.AcceptChanges();

            // Replaces the caller's reference, so any DataSet passed in is discarded rather than
            // filled.
            roDsMailInfo = odsMailInfo;
        }

        #endregion
    }
}
