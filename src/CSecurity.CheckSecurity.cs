/*
 * Decides, row by row, whether a login may perform an access on objects held in a DataSet, and
 * builds the rights column names and denial messages that these checks use. The public overloads
 * take either a caller's table or a single id, which they wrap in a one-row table. They add the
 * working columns, reset every row to 2, run the private SM_CheckSecurity pipeline and report the
 * result as a bool. The pipeline copies selected rows into a scratch DataSet, lets a helper fill
 * in the copy, then merges the copy back by primary key. Because each layer picks its rows by
 * filter, a later layer mostly sees only the rows earlier layers left undecided. A row is allowed
 * when its OBJECT_PERMISSION ends at 1, and rows matching OBJECT_PERMISSION <> 1 are set to 0
 * before false is returned.
 */
namespace WrenchBizLogic
{
    using System;
    using System.Collections.Generic;
    using System.Data;

    public partial class CSecurity
    {
        /// <summary>
        /// Fills sPermission with the rights column that governs iAccess. When sMessage is still
        /// empty, it also builds a denial message from an action name and the module name. The path
        /// depends first on IsTypeOfAccess: Module, Level/Object with an edit-like access,
        /// Level/Object with any other access, or Stage. The edit-like accesses are Edit,
        /// AddMarkup, AddComments, AddSpecter, CheckOut and AddSquadCheckComments. sMessage must
        /// not be null, because its Length is read at the end.
        /// </summary>
        private void SM_ResolveSecurityAccess(SecurityObjectType iObjectType, SecurityAccessType IsTypeOfAccess, SecurityAccess iAccess, TypeOfSecurity iTypeSecurity, ref DataSet rdsObjectAccess, string sLoginName, ref string sPermission, ref string sMessage)
        {
            // Module names are indexed by the object type value minus one, so a type value of 1
            // reads row 0. Action names are indexed by the access value itself, with no offset.
            string sModuleName = CSecurityMsg.SecurityModuleRightsMsg[(int) iObjectType - 1, 1];
            string sActionName = CSecurityMsg.SecurityObjectRightsMsg[(int) iAccess, 1];
            // For Module access, Approve maps to CAN_COMPLETE with the action Release, and every
            // other access maps to its SecurityObjectColumns entry. The action wording is then
            // adjusted for Create, Edit and the release-style actions of some object types.
            if (IsTypeOfAccess == SecurityAccessType.Module)
            {
                if (iAccess == SecurityAccess.Approve)
                {
                    sPermission = "CAN_COMPLETE";
                    sActionName = "Release";
                }
                else
                {
                    sPermission = CSecurityMsg.SecurityObjectColumns[(int) iAccess, 1];
                }
                if (iAccess == SecurityAccess.Create)
                {
                    sActionName = "Create";
                }
                else if (iAccess == SecurityAccess.Edit)
                {
                    sActionName = "Manage";
                }
                // For change notes and change requests, Approve is worded Release/Close, which
                // overrides the Release set above. The column stays CAN_COMPLETE.
                if (iObjectType == SecurityObjectType.ChangeNote)
                {
                    if (iAccess == SecurityAccess.Approve)
                    {
                        sActionName = "Release/Close";
                    }
                }
                else if ((iObjectType == SecurityObjectType.ChangeRequest) && (iAccess == SecurityAccess.Approve))
                {
                    sActionName = "Release/Close";
                }
                // FactoryOrder Complete keeps its SecurityObjectColumns column and changes only
                // its wording, to Release.
                if ((iObjectType == SecurityObjectType.FactoryOrder) && (iAccess == SecurityAccess.Complete))
                {
                    sActionName = "Release";
                }
            }
            else if ((IsTypeOfAccess == SecurityAccessType.Level || IsTypeOfAccess == SecurityAccessType.Object) && (iAccess == SecurityAccess.Edit || iAccess == SecurityAccess.AddMarkup || iAccess == SecurityAccess.AddComments || iAccess == SecurityAccess.AddSpecter || iAccess == SecurityAccess.CheckOut || iAccess == SecurityAccess.AddSquadCheckComments))
            {
                // Edit-like accesses at Level or Object scope are resolved by
                // SM_CheckViewOrEditSecurity. It receives a cleared sPermission and sMessage as
                // given. Returning here skips the message step at the end of this method, so any
                // message for these requests comes from that call.
                sPermission = string.Empty;
                this.SM_CheckViewOrEditSecurity(iObjectType, ref rdsObjectAccess, sLoginName, iAccess, IsTypeOfAccess, ref sPermission, ref sMessage);
                return;
            }
            // Every other Level or Object access starts from its SecurityObjectColumns entry, and
            // ProductStructure or Project may then replace the column or the wording. A Module
            // request fails this test because it is neither Level nor Object. It also fails the
            // Stage test below, so it goes straight to the message step.
            if ((IsTypeOfAccess == SecurityAccessType.Level || IsTypeOfAccess == SecurityAccessType.Object) && iAccess != SecurityAccess.Edit && iAccess != SecurityAccess.AddMarkup && iAccess != SecurityAccess.AddComments && iAccess != SecurityAccess.CheckOut && iAccess != SecurityAccess.AddSquadCheckComments && iAccess != SecurityAccess.AddSpecter)
            {
                sPermission = CSecurityMsg.SecurityObjectColumns[(int) iAccess, 1];
                if (iObjectType == SecurityObjectType.Documents)
                {
                    if (iAccess == SecurityAccess.AddMarkup)
                    {
                        sPermission = "CAN_ADD_ATTACHMENTS";
                        sActionName = "Add Attachments/Comments/Markups";
                    }
                }
                else if (iObjectType == SecurityObjectType.ProductStructure)
                {
                    // ProductStructure swaps several generic columns for BOM-specific ones. For
                    // example, Revise becomes CAN_RAISE_CHANGE with the action Revise.
                    // Assign_Reassign_Resourse and Delete keep the generic column and change only
                    // their wording.
                    if (iAccess == SecurityAccess.Complete)
                    {
                        sPermission = "CAN_APPROVE";
                        sActionName = "Validate/Complete";
                    }
                    else if (iAccess == SecurityAccess.Revise)
                    {
                        sPermission = "CAN_RAISE_CHANGE";
                        sActionName = "Revise";
                    }
                    else if (iAccess == SecurityAccess.Fast_Track)
                    {
                        sPermission = "CAN_FAST_TRACK_REVISE_BOM";
                        sActionName = "Fast Track Revision";
                    }
                    else if (iAccess == SecurityAccess.Approve_Reject_Request)
                    {
                        sPermission = "CAN_APP_REJ_CR_REQUEST_BOM";
                        sActionName = "Accept/Reject Change Request";
                    }
                    else if (iAccess == SecurityAccess.Approve_Reject_CN_Request)
                    {
                        sPermission = "CAN_APP_REJ_CN_REQUEST_BOM";
                        sActionName = "Accept/Reject Change Note Request";
                    }
                    else if (iAccess == SecurityAccess.Assign_Reassign_Resourse)
                    {
                        sActionName = "Manage Workflow";
                    }
                    else if (iAccess == SecurityAccess.Delete)
                    {
                        sActionName = "Remove";
                    }
                }
                // Project changes only the action wording. The column chosen at the start of this
                // branch stays.
                if (iObjectType == SecurityObjectType.Project)
                {
                    if (iAccess == SecurityAccess.Create)
                    {
                        sActionName = "Create";
                    }
                    else if (iAccess == SecurityAccess.Edit)
                    {
                        sActionName = "Manage";
                    }
                    else if (iAccess == SecurityAccess.Approve)
                    {
                        sActionName = "Release/Close";
                    }
                    else if (iAccess == SecurityAccess.Delete)
                    {
                        sActionName = "Remove";
                    }
                }
            }
            else if (IsTypeOfAccess == SecurityAccessType.Stage)
            {
                // Stage access uses the stage-specific USER_ACCESS columns for the listed cases.
                // Edit gets USR_ACCESS only when the object type is ProductStructure.
                if ((iAccess == SecurityAccess.Edit) && (iObjectType == SecurityObjectType.ProductStructure))
                {
                    sPermission = "USR_ACCESS";
                    sActionName = "Edit BOM";
                }
                else if (iAccess == SecurityAccess.View)
                {
                    sPermission = "USER_ACCESS_VIEW_DOC";
                }
                else if (iAccess == SecurityAccess.AddAttachment)
                {
                    sPermission = "USER_ACCESS_COMMENT";
                    sActionName = "Comment/Attachment";
                }
                else if (iAccess == SecurityAccess.ViewSpecter)
                {
                    sPermission = "USER_ACCESS_SPECTER";
                }
                else if (iAccess == SecurityAccess.CheckOut)
                {
                    sPermission = "USER_ACCESS_CHECKIN_CHECKOUT";
                    sActionName = "Check In/Check Out/Replace";
                }
                else
                {
                    // Any other Stage access uses the generic SecurityObjectColumns entry. This
                    // includes Edit on object types other than ProductStructure.
                    sPermission = CSecurityMsg.SecurityObjectColumns[(int) iAccess, 1];
                }
            }
            // An existing message is never overwritten, so a message set earlier wins. The wording
            // follows iTypeSecurity, not IsTypeOfAccess, and a type other than Object, Level or
            // Stage leaves the message empty. For example, when both are Stage and the access is
            // CheckOut, the message reads that the user does not have security permission to Check
            // In/Check Out/Replace in this workflow stage.
            if (sMessage.Length == 0)
            {
                if (iTypeSecurity == TypeOfSecurity.Object)
                {
                    sMessage = "You do not have " + sActionName + " permission in " + sModuleName + ".";
                }
                else if (iTypeSecurity == TypeOfSecurity.Level)
                {
                    sMessage = "You do not have " + sActionName + " permission in this genealogy:";
                }
                else if (iTypeSecurity == TypeOfSecurity.Stage)
                {
                    sMessage = "You do not have security permission to " + sActionName + " in this workflow stage.";
                }
            }
        }

        /// <summary>
        /// Sets sfailureMessage from the module name and the name of the specific right
        /// iPermission. It also puts the matching view or edit rights column into sRights.
        /// sfailureMessage is always overwritten, but sRights keeps the caller's value when no
        /// branch below matches. Object scope names the module in the message, and every other
        /// scope uses the genealogy wording.
        /// </summary>
        private void SM_ColumnCreationForViewOrEdit(SecurityObjectType iObjectType, SecurityAccess iObjectAccess, int iPermission, ref string sRights, ref string sfailureMessage, SecurityAccessType IsTypeOfAccess)
        {
            string sModuleName = CSecurityMsg.SecurityModuleRightsMsg[(int) iObjectType - 1, 1];
            // The right name is indexed by iPermission, the specific view or edit code, not by
            // iObjectAccess. The message therefore names the precise right, such as a
            // work-in-progress right, rather than plain View or Edit.
            string sRightName = CSecurityMsg.SecurityObjectRightsMsg[iPermission, 1];
            if (IsTypeOfAccess == SecurityAccessType.Object)
            {
                sfailureMessage = "You do not have " + sRightName + " permission in this " + sModuleName + ".";
            }
            else
            {
                sfailureMessage = "You do not have " + sRightName + " permission in this genealogy:";
            }
            if (iObjectAccess == SecurityAccess.View)
            {
                // The work-in-progress, transmittal-released and workflow-completed view codes
                // select their view columns. ViewObsoletedocuments shares the workflow-completed
                // view column.
                if (iPermission == (int) SecurityAccess.ViewWorkinProgress)
                {
                    sRights = "CAN_VIEW_WORK_IN_PROGRESS";
                }
                else if (iPermission == (int) SecurityAccess.ViewTransmittalReleased)
                {
                    sRights = "CAN_VIEW_TRANSMITTAL_RELEASED";
                }
                else if (iPermission == (int) SecurityAccess.ViewWorkflowCompleted)
                {
                    sRights = "CAN_VIEW_WORKFLOW_COMPLETED";
                }
                else if (iPermission == (int) SecurityAccess.ViewObsoletedocuments)
                {
                    sRights = "CAN_VIEW_WORKFLOW_COMPLETED";
                }
            }
            else if ((iObjectAccess == SecurityAccess.Edit || iObjectAccess == SecurityAccess.AddMarkup || iObjectAccess == SecurityAccess.AddComments || iObjectAccess == SecurityAccess.AddSpecter || iObjectAccess == SecurityAccess.CheckOut || iObjectAccess == SecurityAccess.AddSquadCheckComments)
                && (iPermission == (int) SecurityAccess.EditWorkinProgress || iPermission == (int) SecurityAccess.EditTransmittalReleased || iPermission == (int) SecurityAccess.EditWorkflowCompleted || iPermission == (int) SecurityAccess.EditObsoletedocuments || iPermission == (int) SecurityAccess.ViewObsoletedocuments))
            {
                // For the edit-like accesses, each edit code maps to its CAN_EDIT column.
                // EditObsoletedocuments shares the workflow-completed edit column, the same way
                // the view case shares its column.
                if (iPermission == (int) SecurityAccess.EditWorkinProgress)
                {
                    sRights = "CAN_EDIT_WORK_IN_PROGRESS";
                }
                else if (iPermission == (int) SecurityAccess.EditTransmittalReleased)
                {
                    sRights = "CAN_EDIT_TRANSMITTAL_RELEASED";
                }
                else if (iPermission == (int) SecurityAccess.EditWorkflowCompleted)
                {
                    sRights = "CAN_EDIT_WORKFLOW_COMPLETED";
                }
                else if (iPermission == (int) SecurityAccess.EditObsoletedocuments)
                {
                    sRights = "CAN_EDIT_WORKFLOW_COMPLETED";
                }
            }
        }

        /// <summary>
        /// Runs the security layers chosen by iTypeOfSecurity over table 0 of rdsObjectAccess,
        /// writing OBJECT_PERMISSION and SEC_MESSAGE on each row. Each step copies the selected
        /// rows into a fresh DataSet, lets a helper work on the copy, then merges the copy back
        /// into table 0. The merge updates existing rows instead of appending them because the
        /// public callers set a primary key first. Nothing is returned, and callers read the final
        /// permissions from the table.
        /// </summary>
        private void SM_CheckSecurity(SecurityObjectType iObjectType, ref DataSet rdsObjectAccess, string sLoginName, SecurityAccess iObjectAccess, TypeOfSecurity iTypeOfSecurity)
        {
            DataRow[] rowArray = null;
            DataSet objDs = new DataSet();
            try
            {
                // Object scope first applies object rights to all rows. Rows still undecided then
                // go to stage rights if the user is in the active workflow stage, to genealogy
                // rights if the object has a genealogy, and to module rights otherwise.
                if (iTypeOfSecurity == TypeOfSecurity.Object)
                {
                    this.SM_ObjectSecurity(iObjectType, ref rdsObjectAccess, sLoginName, iObjectAccess);
                    // A row counts as undecided when OBJECT_PERMISSION equals the Unspecfiled
                    // value or is null. Everything below this line runs only if at least one row
                    // is undecided after object security.
                    rowArray = rdsObjectAccess.Tables[0].Select("OBJECT_PERMISSION =" + (int) SecurityAccessValues.Unspecfiled + "OR OBJECT_PERMISSION IS NULL");
                    if (rowArray.Length != 0)
                    {
                        // Merging into an empty DataSet copies both the rows and the table schema.
                        // The helpers therefore change a separate table, and the original rows
                        // change only when a result is merged back.
                        objDs.Merge(rowArray);
                        objDs.AcceptChanges();
                        this.SM_IsLinkedToWF(iObjectType, sLoginName, ref objDs);
                        rowArray = null;
                        // Only copied rows with a non-zero WF_TEAM_ID after SM_IsLinkedToWF go on
                        // to the active-stage check.
                        rowArray = objDs.Tables[0].Select("WF_TEAM_ID <> 0 AND WF_TEAM_ID IS NOT NULL");
                        if (rowArray.Length > 0)
                        {
                            objDs = null;
                            objDs = new DataSet();
                            objDs.Merge(rowArray);
                            objDs.AcceptChanges();
                            this.WF_IsUserInActiveWFStage(iObjectType, iObjectAccess, ref objDs, sLoginName);
                            rowArray = null;
                            // Only rows with USER_IN_ACTIVE equal to 1 reach SM_StageSecurity, and
                            // only its result is merged back. Rows whose user is not in the active
                            // stage are never merged here, so they stay undecided for the
                            // genealogy and module layers.
                            rowArray = objDs.Tables[0].Select("USER_IN_ACTIVE = 1");
                            if (rowArray.Length > 0)
                            {
                                objDs = null;
                                objDs = new DataSet();
                                objDs.Merge(rowArray);
                                objDs.AcceptChanges();
                                this.SM_StageSecurity(iObjectType, ref objDs, sLoginName, iObjectAccess);
                                rdsObjectAccess.Tables[0].Merge(objDs.Tables[0]);
                                rdsObjectAccess.AcceptChanges();
                                objDs = null;
                            }
                        }
                        rowArray = null;
                        objDs = null;
                        // Undecided rows are read again from the whole table, so rows that stage
                        // security decided now drop out.
                        rowArray = rdsObjectAccess.Tables[0].Select("OBJECT_PERMISSION =" + (int) SecurityAccessValues.Unspecfiled + "OR OBJECT_PERMISSION IS NULL");
                        if (rowArray.Length > 0)
                        {
                            objDs = new DataSet();
                            objDs.Merge(rowArray);
                            objDs.AcceptChanges();
                            this.SM_IsObjectHavingGenealogy(iObjectType, ref objDs, sLoginName);
                            rowArray = null;
                            // Rows with a non-zero GENO_KEY after SM_IsObjectHavingGenealogy get
                            // genealogy security. Rows without one are not merged back, so their
                            // GENO_KEY in rdsObjectAccess keeps the value set by the caller or the
                            // reset.
                            rowArray = objDs.Tables[0].Select("GENO_KEY <> 0 AND GENO_KEY IS NOT NULL");
                            if (rowArray.Length > 0)
                            {
                                objDs = null;
                                objDs = new DataSet();
                                objDs.Merge(rowArray);
                                objDs.AcceptChanges();
                                this.SM_GenealogySecurity(iObjectType, ref objDs, sLoginName, iObjectAccess);
                                rdsObjectAccess.Tables[0].Merge(objDs.Tables[0]);
                                rdsObjectAccess.AcceptChanges();
                                objDs = null;
                                objDs = new DataSet();
                                if (iObjectAccess == SecurityAccess.View)
                                {
                                    rowArray = null;
                                    // For View only, rows with a genealogy that are not at 1 get a
                                    // second pass. SM_CheckSecuredGenealogySecurity runs first,
                                    // then WF_IsUserInActiveWFResource for rows with SECURE_GENO 1
                                    // and a non-zero WF_RUN_ID. This selection covers the whole
                                    // table, not only the rows decided by the genealogy step just
                                    // above.
                                    rowArray = rdsObjectAccess.Tables[0].Select("GENO_KEY <> 0 AND GENO_KEY IS NOT NULL AND OBJECT_PERMISSION <> 1");
                                    if (rowArray.Length > 0)
                                    {
                                        objDs = null;
                                        objDs = new DataSet();
                                        objDs.Merge(rowArray);
                                        objDs.AcceptChanges();
                                        this.SM_CheckSecuredGenealogySecurity(iObjectType, ref objDs, sLoginName, iObjectAccess);
                                        rowArray = null;
                                        rowArray = objDs.Tables[0].Select("SECURE_GENO = 1 AND WF_RUN_ID <> 0 AND WF_RUN_ID IS NOT NULL");
                                        if (rowArray.Length > 0)
                                        {
                                            objDs = null;
                                            objDs = new DataSet();
                                            objDs.Merge(rowArray);
                                            objDs.AcceptChanges();
                                            this.WF_IsUserInActiveWFResource(iObjectType, ref objDs, sLoginName);
                                            rdsObjectAccess.Tables[0].Merge(objDs.Tables[0]);
                                            rdsObjectAccess.AcceptChanges();
                                            objDs = null;
                                            objDs = new DataSet();
                                        }
                                    }
                                }
                            }
                            rowArray = null;
                            // Module security runs on the rows without genealogy that are still
                            // undecided, so rows decided earlier in this call keep their result.
                            rowArray = rdsObjectAccess.Tables[0].Select("(GENO_KEY = 0 OR GENO_KEY IS NULL) AND (OBJECT_PERMISSION =" + (int) SecurityAccessValues.Unspecfiled + "OR OBJECT_PERMISSION IS NULL)");
                            if (rowArray.Length > 0)
                            {
                                objDs = null;
                                objDs = new DataSet();
                                objDs.Merge(rowArray);
                                objDs.AcceptChanges();
                                // SM_ModuleSecurity works on the copy. Its result reaches
                                // rdsObjectAccess only through the merge below, which matches rows
                                // by OBJECT_ID.
                                this.SM_ModuleSecurity(iObjectType, ref objDs, sLoginName, iObjectAccess);
                                rdsObjectAccess.Tables[0].Merge(objDs.Tables[0]);
                                rdsObjectAccess.AcceptChanges();
                                objDs = null;
                                objDs = new DataSet();
                            }
                        }
                    }
                }
                else if (iTypeOfSecurity == TypeOfSecurity.Level)
                {
                    // Level scope applies genealogy security to every row in place, with no
                    // undecided filter and no copy. The caller then reads OBJECT_PERMISSION from
                    // the same table.
                    this.SM_GenealogySecurity(iObjectType, ref rdsObjectAccess, sLoginName, iObjectAccess);
                    rdsObjectAccess.AcceptChanges();
                }
                else if (iTypeOfSecurity == TypeOfSecurity.Stage)
                {
                    // The Stage layer only denies. Rows whose user is not in the active stage are
                    // set to 0 with a message and merged back, and all other rows keep their value.
                    this.SM_IsLinkedToWF(iObjectType, sLoginName, ref rdsObjectAccess);
                    rowArray = null;
                    rowArray = rdsObjectAccess.Tables[0].Select("WF_TEAM_ID <> 0 AND WF_TEAM_ID IS NOT NULL");
                    if (rowArray.Length > 0)
                    {
                        objDs = null;
                        objDs = new DataSet();
                        objDs.Merge(rowArray);
                        objDs.AcceptChanges();
                        this.WF_IsUserInActiveWFStage(iObjectType, iObjectAccess, ref objDs, sLoginName);
                        rowArray = null;
                        // The denials are written on the copy, so the merge below is what carries
                        // them back into rdsObjectAccess. It overwrites the matching rows through
                        // the primary key.
                        rowArray = objDs.Tables[0].Select("USER_IN_ACTIVE = 0");
                        if (rowArray.Length > 0)
                        {
                            foreach (DataRow row in rowArray)
                            {
                                row["OBJECT_PERMISSION"] = 0;
                                row["SEC_MESSAGE"] = "You are not a active stage user.You can not add object.";
                            }
                            rdsObjectAccess.Tables[0].Merge(objDs.Tables[0]);
                        }
                    }
                    // AcceptChanges runs whether or not any row was denied, so the table is
                    // returned with no pending changes.
                    rdsObjectAccess.AcceptChanges();
                }
                else if (iTypeOfSecurity == TypeOfSecurity.StageSecurity)
                {
                    // StageSecurity denies rows with no workflow team and rows whose user is not
                    // in the active stage, merging those denials back. It then runs stage
                    // security on the remaining rows and merges the result back.
                    this.SM_IsLinkedToWF(iObjectType, sLoginName, ref rdsObjectAccess);
                    rowArray = null;
                    rowArray = rdsObjectAccess.Tables[0].Select("WF_TEAM_ID = 0 OR WF_TEAM_ID IS NULL");
                    if (rowArray.Length > 0)
                    {
                        // These rows belong to rdsObjectAccess itself, so the denial takes effect
                        // in place without a merge.
                        foreach (DataRow row in rowArray)
                        {
                            row["OBJECT_PERMISSION"] = 0;
                            row["SEC_MESSAGE"] = "Current object havn't a work flow. you can not check stage permission for this object.";
                        }
                    }
                    rowArray = null;
                    rowArray = rdsObjectAccess.Tables[0].Select("WF_TEAM_ID <> 0 AND WF_TEAM_ID IS NOT NULL");
                    if (rowArray.Length > 0)
                    {
                        objDs = null;
                        objDs = new DataSet();
                        objDs.Merge(rowArray);
                        objDs.AcceptChanges();
                        this.WF_IsUserInActiveWFStage(iObjectType, iObjectAccess, ref objDs, sLoginName);
                        rowArray = null;
                        rowArray = objDs.Tables[0].Select("USER_IN_ACTIVE = 0");
                        if (rowArray.Length > 0)
                        {
                            foreach (DataRow row in rowArray)
                            {
                                row["OBJECT_PERMISSION"] = 0;
                                row["SEC_MESSAGE"] = "You are not a active stage user.You can not check stage permission.";
                            }
                            rdsObjectAccess.Tables[0].Merge(objDs.Tables[0]);
                        }
                        rowArray = null;
                        // The active rows are selected from the same copy before it is replaced.
                        // One active-stage check therefore splits the team rows into denied rows
                        // and rows passed to SM_StageSecurity.
                        rowArray = objDs.Tables[0].Select("USER_IN_ACTIVE = 1");
                        if (rowArray.Length > 0)
                        {
                            objDs = null;
                            objDs = new DataSet();
                            objDs.Merge(rowArray);
                            objDs.AcceptChanges();
                            this.SM_StageSecurity(iObjectType, ref objDs, sLoginName, iObjectAccess);
                            rdsObjectAccess.Tables[0].Merge(objDs.Tables[0]);
                            rdsObjectAccess.AcceptChanges();
                            objDs = null;
                        }
                    }
                    rdsObjectAccess.AcceptChanges();
                }
            }
            finally
            {
                rowArray = null;
                objDs = null;
            }
        }

        /// <summary>
        /// This is the table form of the check. Table 0 must exist, have rows and have an OBJECT_ID
        /// column, or false is returned before anything is changed. Missing working columns are
        /// added, and OBJECT_ID becomes the primary key so the pipeline's merges update rows in
        /// place. Assigning the key throws if OBJECT_ID holds duplicate or null values.
        /// </summary>
        public bool SM_CheckSecurity(SecurityObjectType iObjectType, ref DataSet rdsObjectAccess, string sLoginName, SecurityAccess iObjectAccess)
        {
            if ((rdsObjectAccess == null) || (rdsObjectAccess.Tables.Count < 1))
            {
                return false;
            }
            if (rdsObjectAccess.Tables[0].Rows.Count < 1)
            {
                return false;
            }
            if (!rdsObjectAccess.Tables[0].Columns.Contains("OBJECT_ID"))
            {
                return false;
            }
            if (!rdsObjectAccess.Tables[0].Columns.Contains("OBJECT_PERMISSION"))
            {
                rdsObjectAccess.Tables[0].Columns.Add("OBJECT_PERMISSION", typeof(int));
            }
            if (!rdsObjectAccess.Tables[0].Columns.Contains("SEC_MESSAGE"))
            {
                rdsObjectAccess.Tables[0].Columns.Add("SEC_MESSAGE", typeof(string));
            }
            if (!rdsObjectAccess.Tables[0].Columns.Contains("WF_TEAM_ID"))
            {
                rdsObjectAccess.Tables[0].Columns.Add("WF_TEAM_ID", typeof(int));
            }
            if (!rdsObjectAccess.Tables[0].Columns.Contains("GENO_KEY"))
            {
                rdsObjectAccess.Tables[0].Columns.Add("GENO_KEY", typeof(int));
            }
            if (!rdsObjectAccess.Tables[0].Columns.Contains("GENEALOGY_STRING"))
            {
                rdsObjectAccess.Tables[0].Columns.Add("GENEALOGY_STRING", typeof(string));
            }
            if (!rdsObjectAccess.Tables[0].Columns.Contains("USER_IN_ACTIVE"))
            {
                rdsObjectAccess.Tables[0].Columns.Add("USER_IN_ACTIVE", typeof(int));
            }
            if (!rdsObjectAccess.Tables[0].Columns.Contains("SECURE_GENO"))
            {
                rdsObjectAccess.Tables[0].Columns.Add("SECURE_GENO", typeof(int));
            }
            if (!rdsObjectAccess.Tables[0].Columns.Contains("IS_WF_RES"))
            {
                rdsObjectAccess.Tables[0].Columns.Add("IS_WF_RES", typeof(int));
            }
            if (!rdsObjectAccess.Tables[0].Columns.Contains("WF_RUN_ID"))
            {
                rdsObjectAccess.Tables[0].Columns.Add("WF_RUN_ID", typeof(int));
            }
            rdsObjectAccess.Tables[0].PrimaryKey = new DataColumn[] { rdsObjectAccess.Tables[0].Columns["OBJECT_ID"] };
            rdsObjectAccess.AcceptChanges();
            foreach (DataRow row in rdsObjectAccess.Tables[0].Rows)
            {
                // Every row starts at 2, with the workflow, active-user, secure-genealogy and
                // message fields cleared. A GENO_KEY supplied by the caller is kept, and an empty
                // one becomes 0. GENEALOGY_STRING is not reset.
                row["OBJECT_PERMISSION"] = 2;
                row["WF_TEAM_ID"] = 0;
                row["WF_RUN_ID"] = 0;
                if (row["GENO_KEY"].ToString().Length == 0)
                {
                    row["GENO_KEY"] = 0;
                }
                row["USER_IN_ACTIVE"] = 0;
                row["SECURE_GENO"] = 0;
                row["IS_WF_RES"] = 0;
                row["SEC_MESSAGE"] = string.Empty;
            }
            // Only the Object-scope layer set runs from this overload.
            this.SM_CheckSecurity(iObjectType, ref rdsObjectAccess, sLoginName, iObjectAccess, TypeOfSecurity.Object);
            if ((rdsObjectAccess != null) && (rdsObjectAccess.Tables.Count > 0))
            {
                if (rdsObjectAccess.Tables[0].Rows.Count <= 0)
                {
                    return true;
                }
                // The table is allowed only when it is empty or no row matches OBJECT_PERMISSION
                // <> 1. Matching rows are forced to 0 and false is returned. For example, rows
                // ending at 1, 0 and 2 give false, and the 2 becomes 0.
                DataRow[] rowArray = rdsObjectAccess.Tables[0].Select("OBJECT_PERMISSION <> 1");
                if (rowArray.Length > 0)
                {
                    foreach (DataRow row in rowArray)
                    {
                        row["OBJECT_PERMISSION"] = 0;
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Single-object form that wraps iObjectID in a one-row table with the same working columns
        /// and runs the table check. On denial, the row's SEC_MESSAGE is appended to rlError and
        /// false is returned, and otherwise the result is true. rlError must be non-null when a
        /// denial is reported. The added message is empty if no layer set one.
        /// </summary>
        public bool SM_CheckSecurity(SecurityObjectType iObjectType, int iObjectID, string sLoginName, SecurityAccess iObjectAccess, ref List<string> rlError)
        {
            DataSet objDs = new DataSet();
            DataTable table = new DataTable();
            try
            {
                table.Columns.Add("OBJECT_ID", typeof(int));
                table.Columns.Add("OBJECT_PERMISSION", typeof(int));
                table.Columns.Add("SEC_MESSAGE", typeof(string));
                table.Columns.Add("WF_TEAM_ID", typeof(int));
                table.Columns.Add("WF_RUN_ID", typeof(int));
                table.Columns.Add("GENO_KEY", typeof(int));
                table.Columns.Add("GENEALOGY_STRING", typeof(string));
                table.Columns.Add("USER_IN_ACTIVE", typeof(int));
                table.Columns.Add("SECURE_GENO", typeof(int));
                table.Columns.Add("IS_WF_RES", typeof(int));
                table.PrimaryKey = new DataColumn[] { table.Columns["OBJECT_ID"] };
                objDs.Tables.Add(table);
                objDs.AcceptChanges();
                // The table check resets this row again, so the starting values here do not decide
                // the outcome. SECURE_GENO is left null here and set to 0 by that reset.
                DataRow row = objDs.Tables[0].NewRow();
                row["OBJECT_ID"] = iObjectID;
                row["OBJECT_PERMISSION"] = 2;
                row["WF_TEAM_ID"] = 0;
                row["WF_RUN_ID"] = 0;
                row["GENO_KEY"] = 0;
                row["USER_IN_ACTIVE"] = 0;
                row["IS_WF_RES"] = 0;
                row["SEC_MESSAGE"] = string.Empty;
                row["GENEALOGY_STRING"] = string.Empty;
                objDs.Tables[0].Rows.Add(row);
                objDs.AcceptChanges();
                if (!this.SM_CheckSecurity(iObjectType, ref objDs, sLoginName, iObjectAccess) && ((objDs != null) && (objDs.Tables.Count > 0)))
                {
                    // OBJECT_PERMISSION is read as text first, so a null value skips the
                    // conversion and the method falls through to true.
                    if ((objDs.Tables[0].Rows.Count > 0) && (objDs.Tables[0].Rows[0]["OBJECT_PERMISSION"].ToString().Length > 0))
                    {
                        if (Convert.ToInt32(objDs.Tables[0].Rows[0]["OBJECT_PERMISSION"].ToString()) != 1)
                        {
                            rlError.Add(objDs.Tables[0].Rows[0]["SEC_MESSAGE"].ToString());
                            return false;
                        }
                    }
                }
                return true;
            }
            finally
            {
                objDs = null;
                table = null;
            }
        }

        /// <summary>
        /// Genealogy-level form of the table check. It requires GENO_KEY, makes GENO_KEY the
        /// primary key, and starts rows undecided at 2, so that group rights can settle a level
        /// without a user row. A row is allowed only if the level check sets it to 1. Duplicate
        /// GENO_KEY values make the key assignment throw.
        /// </summary>
        public bool SM_CheckGenealogySecurity(SecurityObjectType iObjectType, ref DataSet rdsObjectAccess, string sLoginName, SecurityAccess iObjectAccess)
        {
            if ((rdsObjectAccess == null) || (rdsObjectAccess.Tables.Count < 1))
            {
                return false;
            }
            if (rdsObjectAccess.Tables[0].Rows.Count < 1)
            {
                return false;
            }
            if (!rdsObjectAccess.Tables[0].Columns.Contains("GENO_KEY"))
            {
                return false;
            }
            if (!rdsObjectAccess.Tables[0].Columns.Contains("OBJECT_PERMISSION"))
            {
                rdsObjectAccess.Tables[0].Columns.Add("OBJECT_PERMISSION", typeof(int));
            }
            if (!rdsObjectAccess.Tables[0].Columns.Contains("SEC_MESSAGE"))
            {
                rdsObjectAccess.Tables[0].Columns.Add("SEC_MESSAGE", typeof(string));
            }
            if (!rdsObjectAccess.Tables[0].Columns.Contains("WF_TEAM_ID"))
            {
                rdsObjectAccess.Tables[0].Columns.Add("WF_TEAM_ID", typeof(int));
            }
            if (!rdsObjectAccess.Tables[0].Columns.Contains("OBJECT_ID"))
            {
                rdsObjectAccess.Tables[0].Columns.Add("OBJECT_ID", typeof(int));
            }
            if (!rdsObjectAccess.Tables[0].Columns.Contains("GENEALOGY_STRING"))
            {
                rdsObjectAccess.Tables[0].Columns.Add("GENEALOGY_STRING", typeof(string));
            }
            if (!rdsObjectAccess.Tables[0].Columns.Contains("USER_IN_ACTIVE"))
            {
                rdsObjectAccess.Tables[0].Columns.Add("USER_IN_ACTIVE", typeof(int));
            }
            if (!rdsObjectAccess.Tables[0].Columns.Contains("SECURE_GENO"))
            {
                rdsObjectAccess.Tables[0].Columns.Add("SECURE_GENO", typeof(int));
            }
            if (!rdsObjectAccess.Tables[0].Columns.Contains("IS_WF_RES"))
            {
                rdsObjectAccess.Tables[0].Columns.Add("IS_WF_RES", typeof(int));
            }
            if (!rdsObjectAccess.Tables[0].Columns.Contains("WF_RUN_ID"))
            {
                rdsObjectAccess.Tables[0].Columns.Add("WF_RUN_ID", typeof(int));
            }
            rdsObjectAccess.Tables[0].PrimaryKey = new DataColumn[] { rdsObjectAccess.Tables[0].Columns["GENO_KEY"] };
            rdsObjectAccess.AcceptChanges();
            // OBJECT_ID is overwritten with 0 on every row, so rows are told apart only by
            // GENO_KEY, the key assigned above.
            foreach (DataRow row in rdsObjectAccess.Tables[0].Rows)
            {
                row["OBJECT_PERMISSION"] = 2;
                row["WF_TEAM_ID"] = 0;
                row["WF_RUN_ID"] = 0;
                row["OBJECT_ID"] = 0;
                row["USER_IN_ACTIVE"] = 0;
                row["SECURE_GENO"] = 0;
                row["IS_WF_RES"] = 0;
                row["SEC_MESSAGE"] = string.Empty;
            }
            // Only the Level layer runs here, which applies SM_GenealogySecurity to every row.
            this.SM_CheckSecurity(iObjectType, ref rdsObjectAccess, sLoginName, iObjectAccess, TypeOfSecurity.Level);
            if ((rdsObjectAccess != null) && (rdsObjectAccess.Tables.Count > 0))
            {
                if (rdsObjectAccess.Tables[0].Rows.Count <= 0)
                {
                    return true;
                }
                // Rows matching OBJECT_PERMISSION <> 1 are set to 0 and false is returned, while
                // an empty table returns true. For example, rows at 1 and 2 give false, and the 2
                // becomes 0.
                DataRow[] rowArray = rdsObjectAccess.Tables[0].Select("OBJECT_PERMISSION <> 1");
                if (rowArray.Length > 0)
                {
                    foreach (DataRow row in rowArray)
                    {
                        row["OBJECT_PERMISSION"] = 0;
                    }
                    return false;
                }
                rowArray = null;
            }
            return true;
        }

        /// <summary>
        /// Single-genealogy form. iObjectID is stored as GENO_KEY, not as OBJECT_ID, in a one-row
        /// table that the table form then checks at Level scope. On denial, the row's SEC_MESSAGE
        /// is appended to rlError and false is returned.
        /// </summary>
        public bool SM_CheckGenealogySecurity(SecurityObjectType iObjectType, int iObjectID, string sLoginName, SecurityAccess iObjectAccess, ref List<string> rlError)
        {
            DataSet objDs = new DataSet();
            DataTable table = new DataTable();
            try
            {
                // An id of 0 or below is refused before any lookup, with the message added to
                // rlError.
                if (iObjectID <= 0)
                {
                    rlError.Add("Object Id can not less than 0");
                    return false;
                }
                table.Columns.Add("OBJECT_ID", typeof(int));
                table.Columns.Add("OBJECT_PERMISSION", typeof(int));
                table.Columns.Add("SEC_MESSAGE", typeof(string));
                table.Columns.Add("GENEALOGY_STRING", typeof(string));
                table.Columns.Add("WF_TEAM_ID", typeof(int));
                table.Columns.Add("WF_RUN_ID", typeof(int));
                table.Columns.Add("GENO_KEY", typeof(int));
                table.Columns.Add("USER_IN_ACTIVE", typeof(int));
                table.Columns.Add("SECURE_GENO", typeof(int));
                table.Columns.Add("IS_WF_RES", typeof(int));
                // OBJECT_ID is the key only while the row is built. SM_CheckGenealogySecurity
                // replaces it with GENO_KEY, and OBJECT_ID holds 0 here.
                table.PrimaryKey = new DataColumn[] { table.Columns["OBJECT_ID"] };
                objDs.Tables.Add(table);
                objDs.AcceptChanges();
                DataRow row = objDs.Tables[0].NewRow();
                row["OBJECT_ID"] = 0;
                // The starting 0 is replaced by 2 in the table form before any layer runs, so it
                // does not count as a denial.
                row["OBJECT_PERMISSION"] = 0;
                row["WF_TEAM_ID"] = 0;
                row["WF_RUN_ID"] = 0;
                row["GENO_KEY"] = iObjectID;
                row["USER_IN_ACTIVE"] = 0;
                row["IS_WF_RES"] = 0;
                row["SEC_MESSAGE"] = string.Empty;
                row["GENEALOGY_STRING"] = string.Empty;
                objDs.Tables[0].Rows.Add(row);
                objDs.AcceptChanges();
                if (!this.SM_CheckGenealogySecurity(iObjectType, ref objDs, sLoginName, iObjectAccess) && ((objDs != null) && (objDs.Tables.Count > 0)))
                {
                    // A null permission is read as an empty string, which skips the conversion and
                    // leads to a true result.
                    if ((objDs.Tables[0].Rows.Count > 0) && (objDs.Tables[0].Rows[0]["OBJECT_PERMISSION"].ToString().Length > 0))
                    {
                        if (Convert.ToInt32(objDs.Tables[0].Rows[0]["OBJECT_PERMISSION"].ToString()) != 1)
                        {
                            rlError.Add(objDs.Tables[0].Rows[0]["SEC_MESSAGE"].ToString());
                            return false;
                        }
                    }
                }
                return true;
            }
            finally
            {
                objDs = null;
                table = null;
            }
        }
    }
}
