/*
 * Checks whether a login may act on stored objects by reading permission settings from the
 * database, then either throws or writes the result back into the caller's DataSet rows.
 * ValidatePermission throws unless the setting is granted, and needs every group to grant when the
 * user's own value is null. The module and stage checks take rows with OBJECT_ID and fill
 * OBJECT_PERMISSION and SEC_MESSAGE: 1 clears the message, 0 or 2 sets it. In those checks a group
 * or stage granting 1 outranks one refusing with 0. SM_IsLinkedToWF fills workflow run, team and,
 * for documents, TASK_ID, which the stage check's document step reads; SM_ToIdValue normalises
 * every id before it is joined into SQL text.
 */
using System;
using System.Data;
using WrenchSrvShared;
namespace WrenchBizLogic
{
	public partial class CSecurity
	{
		//sLoginName: User Login Name.
		//iGeneologyId: The root object Id for which the security is checked.
		//sPermissionType: CAN_ADD/CAN_RELEASE
		public void ValidatePermission(string sLoginName,int iGeneologyId,string sPermissionType)
		{
			// Returning normally means granted; any refusal is an exception. When the user row's
			// column is non-null it alone decides: 1 grants and any other number refuses without
			// looking at groups. When it is null, every group row must hold 1. For example, group
			// values 1, 1, 0 give a count of 2 against 3 rows, so the check fails.
			bool blnHasPermission = false;
			DataSet rdsSecDetails;
			CDBManager pDBManager;
			string sCaption = string.Empty;
			int iNoPermission = 0;
			    
			try
			{
				// An empty login or permission type is rejected before any query is built.
				if(sLoginName == string.Empty || sPermissionType == string.Empty)
				{
					throw new ArgumentException("Login Name or Permission Type Cannot be Null");
				}

				// The permission type is spliced into both SELECT lists as a column name and read
				// back by that name, so only letters, digits and underscores are accepted, as in
				// CAN_ADD.
				foreach(char cChar in sPermissionType ?? string.Empty)
				{
					if(!char.IsLetterOrDigit(cChar) && cChar != '_')
					{
						throw new ArgumentException("Invalid Permission Type");
					}
				}

				// The two queries go to the database together: the user's own setting for the
				// genealogy key, and the setting of each group the login is in. The code reads
				// their results as Tables[0] and Tables[1].
				string[] SQL= {
						          "SELECT " + sPermissionType + " FROM SEC_LEVEL_DOC_USER WHERE GENO_KEY=" 
								  + iGeneologyId + " AND LOGIN_NAME='"+ CTools.CompileSQL(sLoginName ?? string.Empty)  + "'",
						          "SELECT " + sPermissionType + " FROM SEC_LEVEL_DOC_USER_GRP WHERE GENO_KEY ="
								  + iGeneologyId + " AND USER_GROUP_ID IN (SELECT GROUP_CODE AS USER_GROUP_ID " +
							      "FROM USERS_IN_GROUP WHERE LOGIN_NAME='" + CTools.CompileSQL(sLoginName ?? string.Empty) + "')"
                             };					             

				
				pDBManager = new CDBManager();
				rdsSecDetails = pDBManager.GetData(SQL);
				// Only the first user row is read. A login with no user row at all gets the
				// "missing" error below rather than a permission refusal.
				if(rdsSecDetails.Tables[0].Rows.Count !=0)
				{
					if(rdsSecDetails.Tables[0].Rows[0][sPermissionType] != System.DBNull.Value)
					{
						// int.Parse throws if the stored text is not an integer. Any number other
						// than 1, such as 0, leaves the flag false.
						if(int.Parse(rdsSecDetails.Tables[0].Rows[0][sPermissionType].ToString())==  1)
						{
							blnHasPermission = true;

						}
					}
					else
					{
						iNoPermission = 0;                    
						// With no group rows the flag stays false and the refusal below is thrown.
						if(rdsSecDetails.Tables[1].Rows.Count!= 0)
						{
							foreach(DataRow Row in rdsSecDetails.Tables[1].Rows)
							{
								if(Row[sPermissionType]!= System.DBNull.Value 
									&& int.Parse(Row[sPermissionType].ToString()) == 1)
								{
									iNoPermission++;
								}
								else
								{
									// The first group without a 1 stops the count, so the
									// comparison below fails; one refusing or unset group is
									// enough to deny.
									break;
								}
							}

							if(iNoPermission == rdsSecDetails.Tables[1].Rows.Count)
							{
								blnHasPermission = true;  
							}
						}
					}
				}
				else
				{
					throw new ApplicationException("Unexpected Error :Security Setting for the User is Missing");
				}
				if(!blnHasPermission)
				{
					// The caption only fills the message text; any other permission type leaves it
					// empty.
					switch(sPermissionType)
					{
						case "CAN_ADD":
							sCaption = "Add";
							break;
						case "CAN_RELEASE":
							sCaption = "Release";
							break;
					    
						default:
							break;
					}

					throw new ApplicationException("Unable to Add Document."
							+ "User Does not have " + sCaption + " permission in the Genealogy.");
						
				}	
				
			}
			finally
			{
				rdsSecDetails = null;
				pDBManager = null;
			}
			
		}	
	
		/// <summary>
		/// Description       :Checks the securitiy permission for a Module
		/// Input Parameters  :iModuleType   - [SecurityObjectType] module type
		///                    rdsModuleAccess - [DataSet] module details
		///                    sLoginName    - [string] user login name
		///                    iModuleAccess - [SecurityAccess] operation type  
		/// </summary>
		/// <returns>None</returns>
		private void  SM_ModuleSecurity(CSecurity.SecurityObjectType iModuleType,
			ref DataSet rdsModuleAccess,string sLoginName,CSecurity.SecurityAccess iModuleAccess)
		{

			// Rewrites OBJECT_PERMISSION and SEC_MESSAGE in place on rdsModuleAccess.Tables[0],
			// which must already have those columns and OBJECT_ID. User settings are applied first
			// and group settings second, and the group pass touches only rows left at 2.
			string sPermissionCol = string.Empty;
			string sModuleFilter = string.Empty;
			string sModuleIds = string.Empty;
			string sNoPermissionMessage = string.Empty;

			int iModuleTypeId = (int)iModuleType;
			// Stays -1 for module types other than StatutoryBodyGroup and ProductStructure, so
			// those queries filter on MODULE_ID=-1. A failed TryParse in the single-row branch
			// sets it to 0.
			int iModuleId = -1;
			int iModulePermission = -1;
			DataSet rdsObjectSecDetails = new DataSet();
			CDBManager pDBManager = null;
			System.Text.StringBuilder sbdSQL = null;

			try
			{
				//if the login name is not passed throw an exception
				if(sLoginName.Length == 0)
				{
					throw new ArgumentException("Invalid LoginName.");
				}

				//Throw an exception if the module details are not found
				if( rdsModuleAccess == null || rdsModuleAccess.Tables.Count == 0 || 
					rdsModuleAccess.Tables[0].Rows.Count == 0)
				{
					throw new ArgumentException("Failed to get module details.");
				}

				//Retrieve the security details.
				SM_ResolveSecurityAccess(iModuleType,CSecurity.SecurityAccessType.Module,
					iModuleAccess, CSecurity.TypeOfSecurity.Object, ref rdsModuleAccess,
					sLoginName, ref sPermissionCol, ref sNoPermissionMessage);

				// SM_ResolveSecurityAccess supplies the column name and the refusal message. An
				// empty column name means no check applies, and the rows are left unchanged.
				if(sPermissionCol.Length == 0)
				{
					return;
				}

				if(iModuleTypeId == (int)CSecurity.SecurityObjectType.StatutoryBodyGroup || 
					iModuleTypeId == (int)CSecurity.SecurityObjectType.ProductStructure)
				{
					// Several rows are filtered by an IN list, while a single row is filtered by
					// equality on its parsed id.
					if(rdsModuleAccess.Tables[0].Rows.Count > 1)
					{
						foreach(DataRow Row in rdsModuleAccess.Tables[0].Rows)
						{
							// Builds a comma-separated list of module ids for the IN filter, for
							// example "3,7,12". Empty ids are skipped.
							if(sModuleIds == string.Empty)
							{
								sModuleIds = SM_ToIdValue(Row["OBJECT_ID"]);
							}
							else if(Row["OBJECT_ID"].ToString().Length > 0)
							{
								sModuleIds = sModuleIds + "," + SM_ToIdValue(Row["OBJECT_ID"]);
							}
						}
					}
					else
					{
						int.TryParse(rdsModuleAccess.Tables[0].Rows[0]["OBJECT_ID"].ToString(),out iModuleId);
					}
				}

				if(sModuleIds.Length == 0)
				{
					// This also covers several rows whose ids are all empty, which fall back to
					// the equality filter on iModuleId.
					sModuleFilter = " AND MODULE_ID="+ iModuleId;
				}
				else if(sModuleIds.Length > 0)
				{
					sModuleFilter = " AND MODULE_ID IN(" + sModuleIds + ")";
				}

				//Construct SQL for retriving permissions for the user and for the user groups
				sbdSQL = new System.Text.StringBuilder();
				// Both lookups compare the login in upper case, so case differences in stored
				// names do not matter. The ';' batches the group query with the user query so that
				// it comes back as the second table.
				sbdSQL.Append("SELECT "+sPermissionCol+" AS SEC_SETTING,MODULE_ID FROM  SEC_MODULE_USER "
					+ "WHERE UPPER(LOGIN_NAME) = '"+ CTools.CompileSQL(sLoginName.ToUpper()) + "'");
				sbdSQL.Append(" AND FUNC_ID = " + iModuleTypeId + " "+ sModuleFilter + " " );
				sbdSQL.Append(" ;SELECT "+sPermissionCol+" AS SEC_SETTING,MODULE_ID FROM ");
				sbdSQL.Append(" SEC_MODULE_USER_GRP INNER JOIN USERS_IN_GROUP ON  ");
				sbdSQL.Append(" SEC_MODULE_USER_GRP.USER_GROUP_ID = USERS_IN_GROUP.GROUP_CODE ");
				sbdSQL.Append(" WHERE UPPER(USERS_IN_GROUP.LOGIN_NAME) ='" 
					+ CTools.CompileSQL(sLoginName.ToUpper()) + "'");
				sbdSQL.Append(" AND FUNC_ID = " + iModuleTypeId + " " + sModuleFilter + " " );

				pDBManager = new CDBManager();
				
				//Execute the SQL and get the permisions.
				rdsObjectSecDetails = pDBManager.GetData(sbdSQL.ToString());
				sbdSQL = null;

				// The user pass runs only when at least one user row came back.
				if(rdsObjectSecDetails!=null && rdsObjectSecDetails.Tables.Count >0
					&& rdsObjectSecDetails.Tables[0].Rows.Count >0 )
				{

					if(iModuleTypeId == (int)CSecurity.SecurityObjectType.StatutoryBodyGroup || 
						iModuleTypeId == (int)CSecurity.SecurityObjectType.ProductStructure)
					{
						DataRow[] drowsModule = null;
						foreach(DataRow Row in rdsModuleAccess.Tables[0].Rows)
						{
							if(Row["OBJECT_ID"].ToString().Length >0)
							{
								iModulePermission = -1;
								// Rows are matched to user settings by module id. A row with no
								// user setting keeps its current OBJECT_PERMISSION, so it reaches
								// the group pass only if it already held 2.
								drowsModule =  rdsObjectSecDetails.Tables[0].Select(
									"MODULE_ID=" + Convert.ToInt32(Row["OBJECT_ID"].ToString()));

								if(drowsModule.Length > 0)
								{
									// A non-numeric SEC_SETTING parses to 0 and is treated as a
									// refusal. Values other than 0, 1 or 2 are stored, but
									// SEC_MESSAGE is left as it was.
									int.TryParse(drowsModule[0]["SEC_SETTING"].ToString(),out iModulePermission);
									Row["OBJECT_PERMISSION"] = iModulePermission;
									if(iModulePermission == 0 || iModulePermission == 2)
									{
										Row["SEC_MESSAGE"] = sNoPermissionMessage;
									}
									else if(iModulePermission == 1)
									{
										Row["SEC_MESSAGE"] = string.Empty;
									}
								}
							}
							drowsModule = null;
						}
					}
					else
					{
						// Only the first user row is used. An empty setting leaves every row
						// unchanged and also keeps them out of the group pass unless they already
						// hold 2.
						if(rdsObjectSecDetails.Tables[0].Rows[0]["SEC_SETTING"].ToString().Length >0)
						{
							int.TryParse(rdsObjectSecDetails.Tables[0].Rows[0]["SEC_SETTING"].ToString(),out iModulePermission);
							// The one module setting applies to every row passed in.
							foreach(DataRow Row in rdsModuleAccess.Tables[0].Rows)
							{
								Row["OBJECT_PERMISSION"] = iModulePermission;

								if(iModulePermission == 0 || iModulePermission == 2)
								{
									Row["SEC_MESSAGE"] = sNoPermissionMessage;
								}
								else if(iModulePermission == 1)
								{
									Row["SEC_MESSAGE"] = string.Empty;
								}
							}
						}
					}
				}
				else if(rdsObjectSecDetails != null && rdsObjectSecDetails.Tables.Count > 0 
						   && rdsObjectSecDetails.Tables[0].Rows.Count < 1)
				{
					// When there is no user-level row at all, every row is marked 2 so that
					// the group pass below can fill it.
					foreach(DataRow Row in rdsModuleAccess.Tables[0].Rows)
					{
						Row["OBJECT_PERMISSION"] = 2;
						Row["SEC_MESSAGE"] = sNoPermissionMessage;
					}
				}
				
				// The group pass resolves only rows still at 2, so an explicit user-level 0 or 1
				// is never overridden by a group.
				if( rdsObjectSecDetails!=null && rdsObjectSecDetails.Tables.Count >1
					&& rdsObjectSecDetails.Tables[1].Rows.Count >0 )
				{
					DataRow[] drowsModule = rdsModuleAccess.Tables[0].Select("OBJECT_PERMISSION=2");

					if( drowsModule.Length > 0)
					{
						if(iModuleTypeId == (int)CSecurity.SecurityObjectType.StatutoryBodyGroup || 
							iModuleTypeId == (int)CSecurity.SecurityObjectType.ProductStructure)
						{
							DataRow[] drowsGroup = null;
							foreach(DataRow Row in drowsModule)
							{
								if(Row["OBJECT_ID"].ToString().Length >0)
								{
									drowsGroup =  rdsObjectSecDetails.Tables[1].Select(
										"MODULE_ID=" + Convert.ToInt32(Row["OBJECT_ID"].ToString()));

									if(drowsGroup.Length > 0)
									{
										DataSet rdsTempDS = new DataSet();
										// Merging copies the matching group rows into a scratch
										// table so that Select can test their SEC_SETTING values
										// as a set.
										rdsTempDS.Merge(drowsGroup);
										rdsTempDS.AcceptChanges();

										// Any granting group wins; for example, groups holding 0
										// and 1 give 1. When no group grants, a denial gives 0,
										// and with neither the row stays at 2.
										DataRow[] darrGranted = rdsTempDS.Tables[0].Select("SEC_SETTING = 1");

										if(darrGranted.Length == 0)
										{
											DataRow[] darrDenied = rdsTempDS.Tables[0].Select("SEC_SETTING = 0");

											if(darrDenied.Length == 0)
											{
												Row["OBJECT_PERMISSION"] = 2;
												Row["SEC_MESSAGE"] = sNoPermissionMessage;
											}
											else
											{
												Row["OBJECT_PERMISSION"] = 0;
												Row["SEC_MESSAGE"] = sNoPermissionMessage;
											}
										}
										else
										{
											Row["OBJECT_PERMISSION"] = 1;
											Row["SEC_MESSAGE"] = string.Empty;
										}
										rdsTempDS = null;
									}
								}
								drowsGroup = null;
							}
						}
						else if(rdsObjectSecDetails.Tables[1].Rows.Count > 0)
						{
							// For other module types group rows are not matched by module id: one
							// granting group anywhere grants every row still at 2.
							DataRow[] darrGranted = rdsObjectSecDetails.Tables[1].Select("SEC_SETTING = 1");
							DataRow[] darrDenied = rdsObjectSecDetails.Tables[1].Select("SEC_SETTING = 0");

							// The group result applies to every row still at 2.
							foreach(DataRow Row in drowsModule)
							{
								if(darrGranted.Length == 0)
								{
									if(darrDenied.Length == 0)
									{
										Row["OBJECT_PERMISSION"] = 2;
										Row["SEC_MESSAGE"] = sNoPermissionMessage;
									}
									else
									{
										Row["OBJECT_PERMISSION"] = 0;
										Row["SEC_MESSAGE"] = sNoPermissionMessage;
									}
								}
								else
								{
									Row["OBJECT_PERMISSION"] = 1;
									Row["SEC_MESSAGE"] = string.Empty;
								}
							}
						}
					}
					drowsModule = null;
				}
			}
			finally
			{
				sbdSQL =  null;
				rdsObjectSecDetails = null;
				pDBManager = null;
			}

		}

		private void SM_ObjectSecurity(CSecurity.SecurityObjectType iObjectType,
			ref DataSet rdsObjectAccess,string sLoginName,CSecurity.SecurityAccess iObjectAccess)
		{
			// Dispatches by object type. Documents go to SM_DocumentObjectSecurity for any access
			// other than None, and projects and work breakdown structures go to
			// SM_ProjectObjectSecurity only for Edit. Other types return without changes.
			if(iObjectAccess == CSecurity.SecurityAccess.None)
			{
				return;
			}

			if(iObjectType == CSecurity.SecurityObjectType.Documents)
			{
				SM_DocumentObjectSecurity(ref rdsObjectAccess, CSecurity.SecurityObjectType.Documents,sLoginName,iObjectAccess);
			}
			else if(iObjectType == CSecurity.SecurityObjectType.Project || 
				iObjectType == CSecurity.SecurityObjectType.WorkBreakdownStructure)
			{
				if(iObjectAccess == CSecurity.SecurityAccess.Edit)
					SM_ProjectObjectSecurity(ref rdsObjectAccess, sLoginName, iObjectType);
			}
			return;
		}

		/// <summary>
		/// Description       :Checks the work flow stage permission for objects
		/// Input Parameters  :iObjectType   - [SecurityObjectType] object type
		///                    rdsObjectAccess - [DataSet] object details
		///                    sLoginName    - [string] user login name
		///                    iObjectAccess - [SecurityAccess] operation type 
		/// </summary>
		/// <returns>None</returns>
		private void SM_StageSecurity(CSecurity.SecurityObjectType iObjectType, ref DataSet rdsObjectAccess,string sLoginName,CSecurity.SecurityAccess iObjectAccess)
		{
			string sObjectType = string.Empty;
			string sObjectIDs = string.Empty;
			string sObjectFilter = string.Empty;
			string sPermissionCol = string.Empty;
			string sNoPermissionMessage = string.Empty;
			DataSet rdsObjectSecDetails = new DataSet();
			DataSet rdsWFSecDetails = new DataSet();
			System.Text.StringBuilder sbdSQL;
			CDBManager pDBManager;

			try
			{
				pDBManager = new CDBManager();
				if( rdsObjectAccess == null || rdsObjectAccess.Tables.Count < 1 || rdsObjectAccess.Tables[0].Rows.Count < 1)
				{
					return;
				}

				if(rdsObjectAccess.Tables[0].Rows.Count > 0)
				{
					// A single row with OBJECT_ID -1 makes the whole batch skip the stage check.
					DataRow[] drows = rdsObjectAccess.Tables[0].Select("OBJECT_ID = -1");
					if(drows.Length >0) 
					{
						return;
					}
					drows = null;
				}
				
				// Maps the object type to the code compared with WF_RUN.OBJECT_TYPE below.
				// Unmapped types leave the code empty.
				switch(iObjectType)
				{
					case CSecurity.SecurityObjectType.Documents:
						sObjectType = "DOC";
						break;
					case CSecurity.SecurityObjectType.ChangeRequest:
						sObjectType = "DCR";
						break;
					case CSecurity.SecurityObjectType.ChangeNote:
						sObjectType = "DCN";
						break;
					case CSecurity.SecurityObjectType.ProductStructure:
						sObjectType = "BOM";
						break;
					case CSecurity.SecurityObjectType.Part:
						sObjectType = "PRT";
						break;
					case CSecurity.SecurityObjectType.Task:
						sObjectType = "TSK";
						break;
					case CSecurity.SecurityObjectType.MOM:
						sObjectType = "MOM";
						break;
					default:
						break;
				}

				// Resolve the permission column and the no permission message for the stage.
				SM_ResolveSecurityAccess(iObjectType,CSecurity.SecurityAccessType.Stage, iObjectAccess,
					CSecurity.TypeOfSecurity.Stage, ref rdsObjectAccess, sLoginName, ref sPermissionCol, ref sNoPermissionMessage);
				// An empty permission column means no stage check applies to this access.
				if(sPermissionCol.Length == 0)
				{
					return;
				}
        
				// Task behaviour is different when compared to other modules in a non-fluid work flow
				if ( iObjectType == CSecurity.SecurityObjectType.Task
						&& iObjectAccess == CSecurity.SecurityAccess.Edit )
				{
					// For a task being edited, every row is granted without any stage lookup.
					foreach(DataRow Row in rdsObjectAccess.Tables[0].Rows)
					{
						Row["OBJECT_PERMISSION"] = 1;
						Row["SEC_MESSAGE"] = string.Empty;
					}
					return;
				}
				if(rdsObjectAccess.Tables[0].Rows.Count > 1)
				{
					foreach(DataRow Row in rdsObjectAccess.Tables[0].Rows)
					{
						if(sObjectIDs.Length == 0)
						{
							sObjectIDs = SM_ToIdValue(Row["OBJECT_ID"]);
						}
						else if(Row["OBJECT_ID"].ToString().Length > 0)
						{
							sObjectIDs = sObjectIDs + "," + SM_ToIdValue(Row["OBJECT_ID"]);
						}
					}
					// If every id is empty the filter stays empty, no stage query runs, and the
					// rows keep their values.
					if(sObjectIDs.Length > 0)
					{
						sObjectFilter = "AND WR.OBJECT_ID in (" + sObjectIDs + ")";
					}
				}
				else if(rdsObjectAccess.Tables[0].Rows.Count == 1)
				{
					sObjectIDs = SM_ToIdValue(rdsObjectAccess.Tables[0].Rows[0]["OBJECT_ID"]);
					sObjectFilter = "AND WR.OBJECT_ID =" + sObjectIDs;
				}

				if(sObjectIDs.Length >0 && sObjectFilter.Length >0)
				{
					sbdSQL= new System.Text.StringBuilder();
					// For each object of this type, reads the access settings of the stage its
					// workflow run was sent to, taking only routing history rows with STATUS 0.
					// sPermissionCol must name one of the selected access columns, or the per-row
					// checks below change nothing.
					sbdSQL.Append(" SELECT WTSD.STAGE_TYPE,RH.IS_EXTERNAL,WR.GUIDED_UNGUIDED,");
					sbdSQL.Append(" WR.OBJECT_ID,WTSD.WF_TEAM_ID,WTSD.USR_ACCESS,WTSD.USER_ACCESS_COMMENT,");
					sbdSQL.Append(" WTSD.USER_ACCESS_SQUADCHECK,WTSD.USER_ACCESS_SPECTER,");
					sbdSQL.Append(" WTSD.USER_ACCESS_MARKUP,WTSD.USER_ACCESS_VIEW_DOC,USER_ACCESS_CHECKIN_CHECKOUT FROM WF_RUN WR ");
					sbdSQL.Append(" INNER JOIN WF_RUN_ROUTING_HISTORY RH ON RH.RUN_ID=WR.RUN_ID AND RH.STATUS=0 ");
					sbdSQL.Append(" INNER JOIN WF_TEAM_STAGE_DET WTSD ON WTSD.WF_TEAM_ID=WR.WF_TEAM_ID ");
					sbdSQL.Append(" AND WTSD.STAGE_ID=RH.SENT_TO_STAGE_ID ");
					sbdSQL.Append(" WHERE WR.OBJECT_TYPE='"+sObjectType+"'"+ sObjectFilter + " ");
					
					rdsObjectSecDetails = pDBManager.GetData(sbdSQL.ToString());

					// Returning here also skips the AcceptChanges and the task step below.
					if(rdsObjectSecDetails == null || rdsObjectSecDetails.Tables.Count < 1)
					{
						return;
					}
					sbdSQL = null;

					if(rdsObjectSecDetails.Tables[0].Rows.Count > 0)
					{
						DataRow[] drows = null;
						DataRow[] drowsGranted = null;
						DataRow[] drowsDenied = null;
						foreach(DataRow Row in rdsObjectAccess.Tables[0].Rows)
						{
							drows = rdsObjectSecDetails.Tables[0].Select("OBJECT_ID="+Row["OBJECT_ID"].ToString());
							// An object in several current stages is granted if any stage holds 1.
							// Otherwise it gets 0 if any stage holds 0, and 2 if none does.
							if(drows.Length >1)
							{
								DataSet rdsTempDS = new DataSet();
								rdsTempDS.Merge(drows);
								rdsTempDS.AcceptChanges();
								
								if(rdsTempDS!= null && rdsTempDS.Tables.Count > 0 && rdsTempDS.Tables[0].Rows.Count > 0
									&& rdsTempDS.Tables[0].Columns.Contains(sPermissionCol))
								{
									drowsGranted = rdsTempDS.Tables[0].Select(sPermissionCol + " = 1");
									if(drowsGranted.Length > 0)
									{
										Row["OBJECT_PERMISSION"] = 1;
										Row["SEC_MESSAGE"] = string.Empty;
									}
									else
									{
										drowsDenied = rdsTempDS.Tables[0].Select(sPermissionCol + " = 0");
										
										if(drowsDenied.Length > 0)
										{
											Row["OBJECT_PERMISSION"] = 0;
											Row["SEC_MESSAGE"] = sNoPermissionMessage;
										}
										else
										{
											Row["OBJECT_PERMISSION"] = 2;
											Row["SEC_MESSAGE"] = sNoPermissionMessage;
										}
									}
								}
								rdsTempDS = null;
							}
							else if(drows.Length == 1 && drows[0].Table.Columns.Contains(sPermissionCol) 
								&& drows[0][sPermissionCol].ToString().Length > 0)
							{
								// With one stage row the stored value is copied as it is, and 0 or
								// 2 carries the message. Objects with no stage row keep their
								// current values.
								if(Convert.ToInt32(drows[0][sPermissionCol].ToString()) == 0 
									|| Convert.ToInt32(drows[0][sPermissionCol].ToString()) == 2)
								{
									Row["SEC_MESSAGE"] = sNoPermissionMessage;
									Row["OBJECT_PERMISSION"] = drows[0][sPermissionCol];
								}
								else
								{
									Row["OBJECT_PERMISSION"] = drows[0][sPermissionCol];
									Row["SEC_MESSAGE"] = string.Empty;
								}

							}
							drows = null;
							drowsGranted = null;
							drowsDenied = null;
						}
					}

				}//end of  if(sObjectIDs.Length >0 && sObjectFilter.Length >0)
				// Commits the edits above before the document step selects rows by
				// OBJECT_PERMISSION.
				rdsObjectAccess.AcceptChanges();
				
				// Work flow condition of the task is propagated to its documents
				if(iObjectType == CSecurity.SecurityObjectType.Documents &&
					rdsObjectAccess.Tables[0].Columns.Contains("TASK_ID"))
				{
					sObjectIDs = string.Empty;
					sObjectFilter = string.Empty;

					// Documents not granted by their own stage, but linked to a task, take the
					// setting of the task's current stage. The TASK_ID column is the kind
					// SM_IsLinkedToWF adds.
					DataRow[] arrObjectInfo = rdsObjectAccess.Tables[0].Select("OBJECT_PERMISSION <> 1 AND TASK_ID <> 0 AND TASK_ID IS NOT NULL");
					if(arrObjectInfo.Length > 1)
					{
						foreach(DataRow Row in arrObjectInfo)
						{
							if(sObjectIDs.Length == 0)
							{
								sObjectIDs = SM_ToIdValue(Row["TASK_ID"]);
							}
							else
							{
								sObjectIDs = sObjectIDs + "," + SM_ToIdValue(Row["TASK_ID"]);
							}
						}
						if(sObjectIDs.Length > 0)
						{
							sObjectFilter = "AND WR.OBJECT_ID in (" + sObjectIDs + ")";
						}
					}
					else if(arrObjectInfo.Length == 1)
					{
						sObjectIDs = SM_ToIdValue(arrObjectInfo[0]["TASK_ID"]);
						sObjectFilter = "AND WR.OBJECT_ID =" + sObjectIDs;
					}

					if(sObjectIDs.Length >0 && sObjectFilter.Length >0)
					{
						sbdSQL= new System.Text.StringBuilder();
						sbdSQL.Append("SELECT WTSD.STAGE_TYPE,RH.IS_EXTERNAL,WR.GUIDED_UNGUIDED,");
						sbdSQL.Append(" WR.OBJECT_ID,WTSD.WF_TEAM_ID,WTSD.USR_ACCESS,WTSD.USER_ACCESS_COMMENT,");
						sbdSQL.Append(" WTSD.USER_ACCESS_SQUADCHECK,WTSD.USER_ACCESS_SPECTER,");
						sbdSQL.Append(" WTSD.USER_ACCESS_MARKUP,WTSD.USER_ACCESS_VIEW_DOC,USER_ACCESS_CHECKIN_CHECKOUT FROM WF_RUN WR ");
						sbdSQL.Append(" INNER JOIN WF_RUN_ROUTING_HISTORY RH ON RH.RUN_ID=WR.RUN_ID AND RH.STATUS=0 ");
						sbdSQL.Append(" INNER JOIN WF_TEAM_STAGE_DET WTSD ON WTSD.WF_TEAM_ID=WR.WF_TEAM_ID ");
						sbdSQL.Append(" AND WTSD.STAGE_ID=RH.SENT_TO_STAGE_ID ");
						// Same stage query as above, but for task runs matched on the documents'
						// task ids.
						sbdSQL.Append(" WHERE WR.OBJECT_TYPE='TSK'"+ sObjectFilter + " ");
						
						rdsWFSecDetails = pDBManager.GetData(sbdSQL.ToString());

						if(rdsWFSecDetails == null || rdsWFSecDetails.Tables.Count < 1)
						{
							return;
						}
						sbdSQL = null;

						if(rdsWFSecDetails.Tables[0].Rows.Count > 0)
						{
							DataRow[] drowsTaskStage = null;
							DataRow[] drowsGranted = null;
							DataRow[] drowsDenied = null;

							foreach(DataRow Row in arrObjectInfo)
							{
								// Stage rows are matched by TASK_ID, so documents sharing a task
								// all receive that task's result.
								drowsTaskStage = rdsWFSecDetails.Tables[0].Select("OBJECT_ID="+Row["TASK_ID"].ToString());
								
								// Same resolution as for the objects' own stages: any 1 grants,
								// otherwise any 0 refuses, otherwise 2.
								if(drowsTaskStage.Length >1)
								{
									DataSet rdsTempDS = new DataSet();
									rdsTempDS.Merge(drowsTaskStage);
									rdsTempDS.AcceptChanges();
									
									if(rdsTempDS!= null && rdsTempDS.Tables.Count > 0 && rdsTempDS.Tables[0].Rows.Count > 0
										&& rdsTempDS.Tables[0].Columns.Contains(sPermissionCol))
									{
										drowsGranted = rdsTempDS.Tables[0].Select(sPermissionCol + " = 1");
										
										if(drowsGranted.Length > 0)
										{
											Row["OBJECT_PERMISSION"] = 1;
											Row["SEC_MESSAGE"] = string.Empty;
										}
										else
										{
											drowsDenied = rdsTempDS.Tables[0].Select(sPermissionCol + " = 0");
											
											if(drowsDenied.Length > 0)
											{
												Row["OBJECT_PERMISSION"] = 0;
												Row["SEC_MESSAGE"] = sNoPermissionMessage;
											}
											else
											{
												Row["OBJECT_PERMISSION"] = 2;
												Row["SEC_MESSAGE"] = sNoPermissionMessage;
											}
										}
									}
								}
								else if(drowsTaskStage.Length == 1 && drowsTaskStage[0].Table.Columns.Contains(sPermissionCol) 
									&& drowsTaskStage[0][sPermissionCol].ToString().Length > 0)
								{
									if(Convert.ToInt32(drowsTaskStage[0][sPermissionCol].ToString()) == 0 
										|| Convert.ToInt32(drowsTaskStage[0][sPermissionCol].ToString()) == 2)
									{
										Row["SEC_MESSAGE"] = sNoPermissionMessage;
										Row["OBJECT_PERMISSION"] = drowsTaskStage[0][sPermissionCol];
									}
									else
									{
										Row["OBJECT_PERMISSION"] = drowsTaskStage[0][sPermissionCol];
										Row["SEC_MESSAGE"] = string.Empty;
									}

								}

								drowsTaskStage = null;
								drowsGranted = null;
								drowsDenied = null;

							}
						}

					}//end of if(sObjectIDs.Length >0 && sObjectFilter.Length >0)
				}
			}
			finally
			{
				pDBManager = null;
				rdsObjectSecDetails = null;
				rdsWFSecDetails = null;
				sbdSQL = null;
			}
			return;
		}
				
		private void SM_IsLinkedToWF(CSecurity.SecurityObjectType iObjectType, string sLoginName, ref DataSet rdsObjectAccess)
		{
			// Records on each row the workflow run and team it is currently tied to, writing
			// WF_RUN_ID and WF_TEAM_ID by name, so the table must have both columns. Open guided
			// runs of the object itself are read first. Documents still without a run are then
			// traced through their task link, which also fills TASK_ID.
			string sObjectType = string.Empty;
			string sObjectIDs = string.Empty;
			string sRunIdFilter = string.Empty;
			DataSet rdsWFRuns = new DataSet();
			DataSet rdsTaskRuns = new DataSet();
            CDBManager pDBManager;
            System.Text.StringBuilder pStringBuilder = null;
			try
			{
				pDBManager = new CDBManager();

				if( rdsObjectAccess == null || rdsObjectAccess.Tables.Count < 1 || rdsObjectAccess.Tables[0].Rows.Count < 1)
				{
					return;
				}
				if(rdsObjectAccess.Tables[0].Rows.Count > 0)
				{
					// A single row with OBJECT_ID -1 makes the whole batch skip the lookup.
					DataRow[] drows = rdsObjectAccess.Tables[0].Select("OBJECT_ID = -1");
					if(drows.Length >0) 
					{
						return;
					}
					drows = null;
				}

				switch(iObjectType)
				{
					case CSecurity.SecurityObjectType.Documents:
						sObjectType = "DOC";
						break;
					
					case CSecurity.SecurityObjectType.ChangeRequest:
						sObjectType = "DCR";
						break;
					
					case CSecurity.SecurityObjectType.ChangeNote:
						sObjectType = "DCN";
						break;
					
					case CSecurity.SecurityObjectType.ProductStructure:
						sObjectType = "BOM";
						break;
					
					case CSecurity.SecurityObjectType.Part:
						sObjectType = "PRT";
						break;
					
					case CSecurity.SecurityObjectType.Task:
						sObjectType = "TSK";
						break;
					
					case CSecurity.SecurityObjectType.MOM:
						sObjectType = "MOM";
						break;
					
					default:
						break;
				}

				if( rdsObjectAccess != null && rdsObjectAccess.Tables.Count > 0 &&
					rdsObjectAccess.Tables[0].Rows.Count > 0)
				{
					if(rdsObjectAccess.Tables[0].Rows.Count == 1)
					{
						sObjectIDs = SM_ToIdValue(rdsObjectAccess.Tables[0].Rows[0]["OBJECT_ID"]);
						// One row is compared with a quoted literal; several rows use an unquoted
						// IN list.
						sRunIdFilter = "AND OBJECT_ID='"+sObjectIDs+"'";
					}
					else
					{
						foreach(DataRow Row in rdsObjectAccess.Tables[0].Rows)
						{
							if(sObjectIDs.Length == 0)
							{
								sObjectIDs = SM_ToIdValue(Row["OBJECT_ID"]);
							}
							else if(Row["OBJECT_ID"].ToString().Length > 0)
							{
								sObjectIDs = sObjectIDs + "," + SM_ToIdValue(Row["OBJECT_ID"]);
							}
						}
						
						if(sObjectIDs.Length > 0)
						{
							sRunIdFilter = "AND OBJECT_ID IN ("+ sObjectIDs +")";
						}
					}
				}
				else
				{
					return;
				}

				// Types outside the seven mapped codes stop here, before any query runs.
				if(sObjectType != "DOC" && sObjectType != "DCN" && sObjectType != "DCR" && sObjectType != "MOM" && sObjectType != "TSK" &&
				   sObjectType != "PRT" && sObjectType != "BOM")
				{
					return;
				}
				if(sRunIdFilter.Length >0)
				{
					pStringBuilder = new System.Text.StringBuilder();
					// Only guided runs (GUIDED_UNGUIDED 1) are read here; the open ones are picked
					// out per row below.
					pStringBuilder.Append("select RUN_ID,STATUS,OBJECT_ID,OBJECT_TYPE,GUIDED_UNGUIDED,WF_TEAM_ID from WF_RUN WHERE OBJECT_TYPE = '"+sObjectType+"'" 
						+ sRunIdFilter +"AND GUIDED_UNGUIDED =1");

					rdsWFRuns= pDBManager.GetData(pStringBuilder.ToString());
					pStringBuilder = null;

					if(rdsWFRuns == null || rdsWFRuns.Tables.Count < 1)
					{
						throw new ApplicationException("Failed to read work flow details.");
					}

					if(rdsWFRuns.Tables[0].Rows.Count > 0)
					{
						foreach(DataRow Row in rdsObjectAccess.Tables[0].Rows)
						{
							// Added filter Status =0 to get the current document/task lock details.
							DataRow[] drowsOpenRun = rdsWFRuns.Tables[0].Select("OBJECT_ID=" 
								+ Convert.ToInt32(Row["OBJECT_ID"].ToString()) + " AND STATUS = 0");
							// When an object has several open runs, only the first match is
							// copied. A row with no open run keeps its current WF_RUN_ID.
							if(drowsOpenRun.Length >0)
							{
								if(drowsOpenRun[0]["RUN_ID"].ToString().Length >0)
								{
									Row["WF_RUN_ID"] = drowsOpenRun[0]["RUN_ID"];
								}
								if(drowsOpenRun[0]["WF_TEAM_ID"].ToString().Length >0)
								{
									Row["WF_TEAM_ID"]= drowsOpenRun[0]["WF_TEAM_ID"];
								}
								
							}
							drowsOpenRun = null;
						}
					}
				}

					
				rdsObjectAccess.AcceptChanges();
				sObjectIDs = string.Empty;
				sRunIdFilter = string.Empty;
				// Filter the records before the query.
				DataRow[] drowsNoRun = rdsObjectAccess.Tables[0].Select("WF_RUN_ID= 0 OR WF_RUN_ID IS NULL");
				if(drowsNoRun.Length > 0)
				{
					if(drowsNoRun.Length == 1)
					{
						sObjectIDs = SM_ToIdValue(drowsNoRun[0]["OBJECT_ID"]);
						sRunIdFilter = "AND WO.OBJECT_ID=" + sObjectIDs;
					}
					else if(drowsNoRun.Length > 1)
					{
						foreach(DataRow Row in drowsNoRun)
						{
							if(sObjectIDs.Length == 0)
							{
								sObjectIDs = SM_ToIdValue(Row["OBJECT_ID"]);
							}          
							else if(Row["OBJECT_ID"].ToString().Length > 0)
							{
								sObjectIDs = sObjectIDs + "," + SM_ToIdValue(Row["OBJECT_ID"]);
							}
                                
						}
						if(sObjectIDs.Length > 0)
						{
							sRunIdFilter = "AND WO.OBJECT_ID  in ("+ sObjectIDs +")";
						}
					}
						
					// Only documents get the task link lookup; other types end with the direct run
					// lookup.
					if(iObjectType == CSecurity.SecurityObjectType.Documents)
					{
							
						if(sObjectIDs.Length > 0 && sRunIdFilter.Length > 0)
						{
							pStringBuilder = new System.Text.StringBuilder();
							// Finds, for each listed document, the task it is linked to
							// (WO.OBJECT_TYPE 0, LINK_TYPE 0) and that task's guided workflow run.
							pStringBuilder.Append("SELECT WO.TASK_ID,WO.OBJECT_ID,WO.OBJECT_TYPE,WR.RUN_ID,WR.WF_TEAM_ID,WR.GUIDED_UNGUIDED FROM WBS_OBJECTS WO ");
							pStringBuilder.Append(" LEFT OUTER JOIN WF_RUN WR ON WR.OBJECT_ID = WO.TASK_ID AND WR.OBJECT_TYPE = 'TSK'");
							pStringBuilder.Append(" WHERE WO.OBJECT_TYPE = 0"+ sRunIdFilter +"AND WO.LINK_TYPE = 0 AND WR.GUIDED_UNGUIDED =1");
									
							rdsTaskRuns = pDBManager.GetData(pStringBuilder.ToString());
							pStringBuilder = null;
								
							// With no linked task run the method returns. Those documents stay
							// without WF_RUN_ID, and the TASK_ID column is not added.
							if(rdsTaskRuns == null || rdsTaskRuns.Tables.Count < 1 
								|| rdsTaskRuns.Tables[0].Rows.Count < 1)
							{
								return;
							}
						}
							
						// Adds TASK_ID so that SM_StageSecurity's document step can find the
						// linked task.
						if(!rdsObjectAccess.Tables[0].Columns.Contains("TASK_ID"))
						{
							rdsObjectAccess.Tables[0].Columns.Add("TASK_ID", typeof(System.Int32));
						}

						DataRow[] drowsTaskRun = null;
						foreach(DataRow Row in drowsNoRun)
						{
							if(Row["OBJECT_ID"].ToString().Length >0)
							{
								drowsTaskRun =  rdsTaskRuns.Tables[0].Select(
									"OBJECT_ID=" +Convert.ToInt32(Row["OBJECT_ID"].ToString()) + " AND OBJECT_TYPE = 0");

								if(drowsTaskRun.Length > 0)
								{
									if(drowsTaskRun[0]["RUN_ID"].ToString().Length >0)
									{
										Row["WF_RUN_ID"] = drowsTaskRun[0]["RUN_ID"];
									}
									if(drowsTaskRun[0]["WF_TEAM_ID"].ToString().Length >0)
									{
										Row["WF_TEAM_ID"]= drowsTaskRun[0]["WF_TEAM_ID"];
									}
									if(drowsTaskRun[0]["TASK_ID"].ToString().Length >0)
									{
										// The stored TASK_ID lets a document be checked against
										// its task's stage later.
										Row["TASK_ID"]= drowsTaskRun[0]["TASK_ID"];
									}
								}
							}
							drowsTaskRun = null;
						}
					}
					rdsObjectAccess.AcceptChanges();
						
				}
				drowsNoRun = null;

			}
			finally
			{
				pDBManager = null;
				rdsWFRuns = null;
				rdsTaskRuns = null;
				pStringBuilder = null;
			}
		}

		/// <summary>
		/// Normalises an id before it is joined into SQL text. An empty value, including DBNull,
		/// whose text is empty, stays empty. Anything else is parsed as a 64-bit integer in the
		/// invariant culture and written back, so "0042" becomes "42" and non-numeric text throws
		/// FormatException.
		/// </summary>
		private static string SM_ToIdValue(object oValue)
		{
			string sValue = oValue.ToString();
			if(sValue.Length == 0)
			{
				return sValue;
			}
			return Convert.ToInt64(sValue, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
