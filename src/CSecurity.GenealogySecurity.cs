/*
 * Adjusts per-row access results in a DataSet that an earlier security check has already filled,
 * covering workflow stage membership, genealogy-level grants and document status. Each method
 * takes rdsObjectAccess by ref and reads keys from its first table (WF_RUN_ID, GENO_KEY or
 * OBJECT_ID). It builds one SQL query from those keys and the login name and runs it through
 * CDBManager.GetData. It then writes OBJECT_PERMISSION, SEC_MESSAGE, GENEALOGY_STRING or
 * OBJECT_RIGHTS back onto the matching rows. All three methods return unchanged when the DataSet
 * is null, has no table or has no rows. SM_CheckViewOrEditSecurity also reports the permission
 * names and message text through its ref strings.
 */
namespace WrenchBizLogic
{
	public partial class CSecurity
	{
		/// <summary>
		/// To Be Used After CheckSecurity and Wf Stage Result is in Data Set
		/// </summary>
		private void WF_IsUserInActiveWFResource(CSecurity.SecurityObjectType iObjectType, ref System.Data.DataSet rdsObjectAccess, string sLoginName)
		{
			// Rewrites IS_WF_RES, OBJECT_PERMISSION and SEC_MESSAGE on rows of the first table
			// whose WF_RUN_ID is filled. The rows must already carry those columns and WF_RUN_ID,
			// which is why this runs after CheckSecurity. If the lookup finds no stage resources
			// for this login, every row with a run id is denied.
			WrenchSrvShared.CDBManager objDB = new WrenchSrvShared.CDBManager();
			{
				// Only index 0 of this array is filled before it is passed to GetData.
				string[] argsSQL = new string[2];
				var vsWhere = string.Empty;
				var vsRunIds = string.Empty;
				System.Data.DataSet dsStageResources = new System.Data.DataSet();

				// A null DataSet, a missing table or an empty table ends the method before any
				// query, so the caller's rows stay as they are.
				if (rdsObjectAccess == null || rdsObjectAccess.Tables.Count < 1 || rdsObjectAccess.Tables[0].Rows.Count < 1)
				{
					return;
				}
				if (rdsObjectAccess.Tables[0].Rows.Count > 0)
				{

					// If any row carries OBJECT_ID -1, the method returns at once and no row is
					// rewritten. SM_GenealogySecurity makes the same check.
					System.Data.DataRow[] drsSelectRecord = rdsObjectAccess.Tables[0].Select("OBJECT_ID= -1");

					if (drsSelectRecord.Length > 0)
					{
						return;
					}
					drsSelectRecord = null;
				}
				// With exactly one row the filter is an equality: WF_RUN_ID 42 gives "RUN_ID =
				// 42". An empty run id leaves vsWhere empty, so no query runs.
				if (rdsObjectAccess.Tables[0].Rows.Count == 1)
				{
					vsRunIds = rdsObjectAccess.Tables[0].Rows[0]["WF_RUN_ID"].ToString();
					if (vsRunIds.Length > 0)
					{
						vsWhere = "RUN_ID = " + vsRunIds;
					}
				}
				else if (rdsObjectAccess.Tables[0].Rows.Count > 1)
				{
					// Every filled WF_RUN_ID is joined into the list; empty values are skipped.
					foreach (System.Data.DataRow drRow in rdsObjectAccess.Tables[0].Rows)
					{
						// The first value seeds the list even when it is empty, and an empty seed
						// is replaced by the next row's value. For example, run ids "", "7", "",
						// "9" give "7,9" and the filter "RUN_ID in(7,9)".
						if (vsRunIds.Length == 0)
						{
							vsRunIds = drRow["WF_RUN_ID"].ToString();
						}
						else if (drRow["WF_RUN_ID"].ToString().Length > 0)
						{
							vsRunIds = vsRunIds + "," + drRow["WF_RUN_ID"];
						}
					}
					if (vsRunIds.Length > 0)
					{
						vsWhere = "RUN_ID in(" + vsRunIds + ")";
					}
				}

				// If no row has a run id, vsWhere stays empty and every row keeps what
				// CheckSecurity wrote.
				if (vsWhere.Length > 0)
				{
					argsSQL[0] = "SELECT RUN_ID,LOGIN_NAME FROM WF_RUN_STAGE_RES_LIST WHERE " + vsWhere + "AND LOGIN_NAME ='" + WrenchSrvShared.CTools.CompileSQL(sLoginName) + "'";
					dsStageResources = objDB.GetData(argsSQL);
					argsSQL = null;

					// A null result or a result with no table leaves every row untouched. An empty
					// table instead falls through, and each row with a run id is marked as denied.
					if (dsStageResources == null || dsStageResources.Tables.Count < 1)
					{
						return;
					}

					System.Data.DataRow[] drSelect = null;

					foreach (System.Data.DataRow drRow in rdsObjectAccess.Tables[0].Rows)
					{
						if (drRow["WF_RUN_ID"].ToString().Length > 0)
						{
							// WF_RUN_ID goes through Convert.ToInt32 before the in-memory Select,
							// so it must hold an integer. The login filter repeats the SQL
							// condition against the rows that were returned.
							drSelect = dsStageResources.Tables[0].Select("RUN_ID =" + System.Convert.ToInt32(drRow["WF_RUN_ID"].ToString()) + " AND " + "LOGIN_NAME ='" + WrenchSrvShared.CTools.CompileSQL(sLoginName) + "'");
							if (drSelect.Length > 0)
							{
								// A match makes the row a stage resource, grants permission and
								// clears any message CheckSecurity left on it.
								drRow["IS_WF_RES"] = 1;
								drRow["OBJECT_PERMISSION"] = 1;
								drRow["SEC_MESSAGE"] = string.Empty;
							}
							else
							{
								// Rows with an empty WF_RUN_ID are skipped by the check above and
								// keep their earlier values; only rows with a run id reach this
								// denial.
								drRow["IS_WF_RES"] = 0;
								drRow["OBJECT_PERMISSION"] = 0;
								drRow["SEC_MESSAGE"] = "You do not have the security permission to View in the genealogy level";
							}
						}
						drSelect = null;
					}
				}
			}
		}
		/// <summary>
		/// To Be Used After CheckSecurity
		/// </summary>
		private void SM_GenealogySecurity(CSecurity.SecurityObjectType iObjectType, ref System.Data.DataSet rdsObjectAccess, string sLoginName, CSecurity.SecurityAccess iObjectAccess)
		{
			// The rest of this method fills these working values per row. The two integers start
			// at -1 to mean "not read yet".
			var vsGenoKeys = string.Empty;
			var vsResolvedColumn = string.Empty;
			var vsViewOrEditColumn = string.Empty;
			var vsGenoKeyFilter = string.Empty;
			string vsNoPermissionMessage = string.Empty;
			// viPermission and viObjectRight are reset to -1 before each row is evaluated, so a
			// value parsed for one row never decides the next.
			int viPermission = -1;
			int viObjectRight = -1;

			string vsSecMessage = string.Empty;
			string vsGenealogyString = string.Empty;

			WrenchSrvShared.CDBManager objDB = new WrenchSrvShared.CDBManager();
			{
				// The three SELECT statements built below fill this DataSet in order: table 0
				// holds grants given directly to the login, table 1 holds grants through the
				// login's groups and table 2 holds the genealogy strings for the keys.
				System.Data.DataSet dsLevelRights = new System.Data.DataSet();

				System.Text.StringBuilder sbSQL = null;
				if (rdsObjectAccess == null || rdsObjectAccess.Tables.Count < 1 || rdsObjectAccess.Tables[0].Rows.Count < 1)
				{
					return;
				}
				if (rdsObjectAccess.Tables[0].Rows.Count > 0)
				{
					// A row with OBJECT_ID -1 stops this method in the same way as in
					// WF_IsUserInActiveWFResource.
					System.Data.DataRow[] drSelectRecords = rdsObjectAccess.Tables[0].Select("OBJECT_ID= -1");
					if (drSelectRecords.Length > 0)
					{
						return;
					}
					drSelectRecords = null;
				}

				// This call fills vsResolvedColumn, the grant column to read, and
				// vsNoPermissionMessage, the base message text for rows without OBJECT_RIGHTS. If no
				// column is resolved, or no row has a GENO_KEY, no query runs and the rows stay as
				// they are.
				SM_ResolveSecurityAccess(iObjectType, CSecurity.SecurityAccessType.Level, iObjectAccess, CSecurity.TypeOfSecurity.Level, ref rdsObjectAccess, sLoginName, ref vsResolvedColumn, ref vsNoPermissionMessage);

				// The GENO_KEY list is built the same way as the run-id list. Keys 3, "", 8 give "
				// GENO_KEY in(3,8)", and a single row with key 3 gives " GENO_KEY=3". The leading
				// space keeps the filter apart from the WHERE keyword it follows in the third
				// statement.
				if (rdsObjectAccess.Tables[0].Rows.Count > 1)
				{
					foreach (System.Data.DataRow drRow in rdsObjectAccess.Tables[0].Rows)
					{
						if (vsGenoKeys == string.Empty)
						{
							vsGenoKeys = drRow["GENO_KEY"].ToString();
						}
						else if (drRow["GENO_KEY"].ToString().Length > 0)
						{
							vsGenoKeys = vsGenoKeys + "," + drRow["GENO_KEY"];
						}
					}
					if (vsGenoKeys.Length > 0)
					{
						vsGenoKeyFilter = " GENO_KEY in(" + vsGenoKeys + ")";
					}
				}
				else if (rdsObjectAccess.Tables[0].Rows.Count == 1)
				{
					vsGenoKeys = rdsObjectAccess.Tables[0].Rows[0]["GENO_KEY"].ToString();

					if (vsGenoKeys.Length > 0)
					{
						vsGenoKeyFilter = " GENO_KEY=" + vsGenoKeys;
					}
				}


				// A query runs only when both a grant column and at least one GENO_KEY are known.
				// Otherwise OBJECT_PERMISSION and SEC_MESSAGE are left as CheckSecurity set them.
				if (vsResolvedColumn.Length > 0 && vsGenoKeyFilter.Length > 0)
				{

					sbSQL = new System.Text.StringBuilder();
					// First statement: direct user grants. GENO_KEY is aliased as OBJECT_ID, which
					// is the name the in-memory Selects below match on. The login is compared in
					// upper case on both sides.
					sbSQL.Append("SELECT " + vsResolvedColumn + ",SEC_GENEALOGY_USER.GENO_KEY AS OBJECT_ID,GENEALOGY.GENEALOGY_STRING FROM  SEC_GENEALOGY_USER ");

					sbSQL.Append(" INNER JOIN GENEALOGY on GENEALOGY.GENO_KEY = SEC_GENEALOGY_USER.GENO_KEY ");

					sbSQL.Append(" WHERE UPPER(LOGIN_NAME) = '" + WrenchSrvShared.CTools.CompileSQL(sLoginName.ToUpper()) + "'");
					sbSQL.Append(" AND OBJECT_TYPE = " + (int)iObjectType + " AND SEC_GENEALOGY_USER." + vsGenoKeyFilter + " ");


					// Second statement: grants through group membership. A login in several groups
					// can return several rows for the same key, and the multiple-row branches of
					// the group pass handle that case.
					sbSQL.Append(" ;SELECT " + vsResolvedColumn + ",SEC_GENEALOGY_USER_GRP.GENO_KEY AS OBJECT_ID,GENEALOGY.GENEALOGY_STRING FROM ");
					sbSQL.Append(" SEC_GENEALOGY_USER_GRP INNER JOIN USERS_IN_GROUP ON  ");
					sbSQL.Append(" SEC_GENEALOGY_USER_GRP.USER_GROUP_ID = USERS_IN_GROUP.GROUP_CODE ");
					sbSQL.Append(" INNER JOIN GENEALOGY on GENEALOGY.GENO_KEY = SEC_GENEALOGY_USER_GRP.GENO_KEY ");

					sbSQL.Append(" WHERE UPPER(USERS_IN_GROUP.LOGIN_NAME) ='" + WrenchSrvShared.CTools.CompileSQL(sLoginName.ToUpper()) + "'");
					sbSQL.Append(" AND OBJECT_TYPE = " + (int)iObjectType + "AND SEC_GENEALOGY_USER_GRP." + vsGenoKeyFilter);

					if (vsGenoKeyFilter.Length > 0)
					{
						sbSQL.Append(" ;SELECT GENEALOGY_STRING,GENO_KEY FROM GENEALOGY WHERE" + vsGenoKeyFilter);
					}


					if (sbSQL != null && sbSQL.Length > 0)
					{
						// The statements are sent as one semicolon-separated batch. Tables 0, 1
						// and 2 are later read by position, so the statements must stay in this
						// order.
						dsLevelRights = objDB.GetData(sbSQL.ToString());
					}
					sbSQL = null;

					// First pass, over direct grants. A row whose table has OBJECT_RIGHTS reads
					// the column that SM_ColumnCreationForViewOrEdit picks from those rights. A
					// row without OBJECT_RIGHTS reads the column resolved earlier.
					if (dsLevelRights != null && dsLevelRights.Tables.Count > 0 && dsLevelRights.Tables[0].Rows.Count > 0)
					{
						System.Data.DataRow[] drSelect;
						foreach (System.Data.DataRow drRow in rdsObjectAccess.Tables[0].Rows)
						{
							if (drRow["GENO_KEY"].ToString().Length > 0)
							{
								viPermission = -1;
								if (drRow["GENO_KEY"].ToString().Length > 0 && drRow.Table.Columns.Contains("OBJECT_RIGHTS"))
								{
									viObjectRight = -1;
									vsViewOrEditColumn = string.Empty;
									vsSecMessage = string.Empty;
									if (drRow["OBJECT_RIGHTS"].ToString().Length > 0)
									{
										int.TryParse(drRow["OBJECT_RIGHTS"].ToString(), out viObjectRight);
									}
									//Security Message to be written based on bit value
									SM_ColumnCreationForViewOrEdit(iObjectType, iObjectAccess, viObjectRight, ref vsViewOrEditColumn, ref vsSecMessage, CSecurity.SecurityAccessType.Level);

									// If the key has no direct grant row, nothing on this row
									// changes in the first pass.
									drSelect = dsLevelRights.Tables[0].Select("OBJECT_ID=" + System.Convert.ToInt32(drRow["GENO_KEY"].ToString()));
									if (drSelect.Length > 0)
									{

										if (drSelect[0].Table.Columns.Contains(vsViewOrEditColumn) && drSelect[0][vsViewOrEditColumn].ToString().Length > 0)
										{
											// The grant value is copied as it is. A value of 1
											// writes no message, and this pass does not clear an
											// earlier message on a granted row.
											drRow["OBJECT_PERMISSION"] = System.Convert.ToInt32(drSelect[0][vsViewOrEditColumn].ToString());
											vsGenealogyString = string.Empty;
											// GENEALOGY_STRING is copied from table 2 only when it
											// is non-empty. Otherwise the message gets an empty
											// path.
											if (dsLevelRights.Tables.Count > 2 && dsLevelRights.Tables[2].Rows.Count > 0)
											{
												System.Data.DataRow[] drrGenealogy = dsLevelRights.Tables[2].Select("GENO_KEY=" + System.Convert.ToInt32(drRow["GENO_KEY"].ToString()));
												if (drrGenealogy.Length > 0 && drrGenealogy[0]["GENEALOGY_STRING"].ToString().Length > 0)
												{
													drRow["GENEALOGY_STRING"] = drrGenealogy[0]["GENEALOGY_STRING"];
													vsGenealogyString = drrGenealogy[0]["GENEALOGY_STRING"].ToString();
												}
												drrGenealogy = null;
											}


											if (System.Convert.ToInt32(drSelect[0][vsViewOrEditColumn].ToString()) != 1)
											{
												// The message is the text from
												// SM_ColumnCreationForViewOrEdit, then the genealogy
												// string, then a period. Base text "X" and genealogy
												// "G" give "XG.".
												drRow["SEC_MESSAGE"] = vsSecMessage + vsGenealogyString + ".";
											}
										}

									}
									drSelect = null;
								}
								else if (drRow["GENO_KEY"].ToString().Length > 0)
								{
									// int.TryParse sets viPermission to 0 when the value is empty
									// or not numeric, so such a grant is stored as 0 and gets the
									// no-permission message.
									System.Data.DataRow[] drSelectRecord = dsLevelRights.Tables[0].Select("OBJECT_ID=" + System.Convert.ToInt32(drRow["GENO_KEY"].ToString()));
									if (drSelectRecord.Length > 0)
									{

										if (drSelectRecord[0].Table.Columns.Contains(vsResolvedColumn))
										{
											int.TryParse(drSelectRecord[0][vsResolvedColumn].ToString(), out viPermission);
											drRow["OBJECT_PERMISSION"] = viPermission;
											vsGenealogyString = string.Empty;
											if (dsLevelRights.Tables.Count > 2 && dsLevelRights.Tables[2].Rows.Count > 0)
											{
												System.Data.DataRow[] drrGenealogy = dsLevelRights.Tables[2].Select("GENO_KEY=" + System.Convert.ToInt32(drRow["GENO_KEY"].ToString()));
												if (drrGenealogy.Length > 0 && drrGenealogy[0]["GENEALOGY_STRING"].ToString().Length > 0)
												{
													drRow["GENEALOGY_STRING"] = drrGenealogy[0]["GENEALOGY_STRING"];
													vsGenealogyString = drrGenealogy[0]["GENEALOGY_STRING"].ToString();
												}
												drrGenealogy = null;

											}


											if (viPermission != 1)
											{
												drRow["SEC_MESSAGE"] = vsNoPermissionMessage + vsGenealogyString + ".";
											}

										}


									}
									drSelectRecord = null;
								}

							}
						}
					}
					else if (dsLevelRights != null && dsLevelRights.Tables.Count > 0 && dsLevelRights.Tables[0].Rows.Count < 1)
					{
						foreach (System.Data.DataRow drRow in rdsObjectAccess.Tables[0].Rows)
						{

							if (drRow.Table.Columns.Contains("OBJECT_RIGHTS"))
							{
								viObjectRight = -1;
								vsViewOrEditColumn = string.Empty;
								vsSecMessage = string.Empty;
								if (drRow["OBJECT_RIGHTS"].ToString().Length > 0)
								{
									int.TryParse(drRow["OBJECT_RIGHTS"].ToString(), out viObjectRight);
								}
								//Security Message to be written based on bit value
								SM_ColumnCreationForViewOrEdit(iObjectType, iObjectAccess, viObjectRight, ref vsViewOrEditColumn, ref vsSecMessage, CSecurity.SecurityAccessType.Level);

								vsGenealogyString = string.Empty;
								if (dsLevelRights.Tables.Count > 2 && dsLevelRights.Tables[2].Rows.Count > 0)
								{
									// GENO_KEY goes through Convert.ToInt32 here, which requires
									// an integer in that column.
									System.Data.DataRow[] drrGenealogy = dsLevelRights.Tables[2].Select("GENO_KEY=" + System.Convert.ToInt32(drRow["GENO_KEY"].ToString()));

									if (drrGenealogy.Length > 0 && drrGenealogy[0]["GENEALOGY_STRING"].ToString().Length > 0)
									{
										drRow["GENEALOGY_STRING"] = drrGenealogy[0]["GENEALOGY_STRING"];
										vsGenealogyString = drrGenealogy[0]["GENEALOGY_STRING"].ToString();
									}
									drrGenealogy = null;
								}

								vsSecMessage = vsSecMessage + vsGenealogyString + ".";


								// A value of 2 is what the group pass selects on, so these rows
								// are reconsidered against group grants.
								drRow["OBJECT_PERMISSION"] = 2;
								drRow["SEC_MESSAGE"] = vsSecMessage;

							}
							else
							{
								vsGenealogyString = string.Empty;
								if (dsLevelRights.Tables.Count > 2 && dsLevelRights.Tables[2].Rows.Count > 0)
								{
									System.Data.DataRow[] drrGenealogy = dsLevelRights.Tables[2].Select("GENO_KEY=" + System.Convert.ToInt32(drRow["GENO_KEY"].ToString()));

									if (drrGenealogy.Length > 0 && drrGenealogy[0]["GENEALOGY_STRING"].ToString().Length > 0)
									{
										drRow["GENEALOGY_STRING"] = drrGenealogy[0]["GENEALOGY_STRING"];
										vsGenealogyString = drrGenealogy[0]["GENEALOGY_STRING"].ToString();
									}
									drrGenealogy = null;
								}


								drRow["OBJECT_PERMISSION"] = 2;
								drRow["SEC_MESSAGE"] = vsNoPermissionMessage + vsGenealogyString + ".";
							}
						}
					}

					// The group pass runs only when table 1 has rows. It looks only at rows whose
					// OBJECT_PERMISSION is 2, whether CheckSecurity or the first pass put that
					// value there.
					if (dsLevelRights != null && dsLevelRights.Tables.Count > 1 && dsLevelRights.Tables[1].Rows.Count > 0)
					{
						System.Data.DataRow[] drReapply = rdsObjectAccess.Tables[0].Select("OBJECT_PERMISSION = 2");
						if (drReapply.Length > 0)
						{
							foreach (System.Data.DataRow drRow in drReapply)
							{
								viPermission = -1;
								if (drRow["GENO_KEY"].ToString().Length > 0 && drRow.Table.Columns.Contains("OBJECT_RIGHTS"))
								{
									viObjectRight = -1;
									vsViewOrEditColumn = string.Empty;
									vsSecMessage = string.Empty;
									if (drRow["OBJECT_RIGHTS"].ToString().Length > 0)
									{
										int.TryParse(drRow["OBJECT_RIGHTS"].ToString(), out viObjectRight);
									}
									//Security Message to be written based on bit value
									SM_ColumnCreationForViewOrEdit(iObjectType, iObjectAccess, viObjectRight, ref vsViewOrEditColumn, ref vsSecMessage, CSecurity.SecurityAccessType.Level);

									// A single group row decides the permission directly. As in
									// the first pass, an unparsable value becomes 0 through
									// TryParse.
									System.Data.DataRow[] drSelect = dsLevelRights.Tables[1].Select("OBJECT_ID=" + System.Convert.ToInt32(drRow["GENO_KEY"].ToString()));

									if (drSelect.Length == 1)
									{

										if (drSelect[0].Table.Columns.Contains(vsViewOrEditColumn))
										{
											int.TryParse(drSelect[0][vsViewOrEditColumn].ToString(), out viPermission);
											drRow["OBJECT_PERMISSION"] = viPermission;
											vsGenealogyString = string.Empty;
											if (dsLevelRights.Tables.Count > 2 && dsLevelRights.Tables[2].Rows.Count > 0)
											{
												System.Data.DataRow[] drrGenealogy = dsLevelRights.Tables[2].Select("GENO_KEY=" + System.Convert.ToInt32(drRow["GENO_KEY"].ToString()));
												if (drrGenealogy.Length > 0 && drrGenealogy[0]["GENEALOGY_STRING"].ToString().Length > 0)
												{
													drRow["GENEALOGY_STRING"] = drrGenealogy[0]["GENEALOGY_STRING"];
													vsGenealogyString = drrGenealogy[0]["GENEALOGY_STRING"].ToString();
												}
												drrGenealogy = null;
											}



											if (viPermission != 1)
											{
												//Duplicate GenealogyString is not Added
												if (vsSecMessage.Contains(vsGenealogyString) == false)
												{
													// The genealogy string is appended only if the
													// message does not already contain it.
													// String.Contains returns true for an empty string,
													// so an empty genealogy string adds no trailing
													// period here.
													vsSecMessage = vsSecMessage + vsGenealogyString + ".";
												}
												drRow["SEC_MESSAGE"] = vsSecMessage;
											}
											else
											{
												// Unlike the first pass, a group grant of 1 clears
												// the message left by the first pass.
												drRow["SEC_MESSAGE"] = string.Empty;
											}


										}
									}
									else if (drSelect.Length > 1)
									{
										// Several group rows for one key are merged into a new
										// DataSet so they can be filtered together. Any 1 grants
										// access. Otherwise any 0 denies with 0. Otherwise the row
										// stays at 2. For example, 0 and 1 give 1, 0 and null give
										// 0, and two nulls give 2.
										System.Data.DataSet dsMultipleTablePermission = new System.Data.DataSet();
										dsMultipleTablePermission.Merge(drSelect);
										dsMultipleTablePermission.AcceptChanges();

										if (dsMultipleTablePermission.Tables[0].Columns.Contains(vsViewOrEditColumn))
										{
											System.Data.DataRow[] drrGranted = dsMultipleTablePermission.Tables[0].Select(vsViewOrEditColumn + "= 1");

											if (drrGranted.Length == 0)
											{

												System.Data.DataRow[] drrDenied = dsMultipleTablePermission.Tables[0].Select(vsViewOrEditColumn + "= 0");
												if (drrDenied.Length == 0)
												{
													drRow["OBJECT_PERMISSION"] = 2;
													//Duplicate GenealogyString is not Added
													if (vsSecMessage.Contains(dsMultipleTablePermission.Tables[0].Rows[0]["GENEALOGY_STRING"].ToString()) == false)
													{
														// The message uses GENEALOGY_STRING from the first
														// merged group row, not from table 2.
														vsSecMessage = vsSecMessage + dsMultipleTablePermission.Tables[0].Rows[0]["GENEALOGY_STRING"] + ".";
													}
													drRow["SEC_MESSAGE"] = vsSecMessage;

												}
												else
												{
													drRow["OBJECT_PERMISSION"] = 0;
													//Duplicate GenealogyString is not Added
													if (vsSecMessage.Contains(dsMultipleTablePermission.Tables[0].Rows[0]["GENEALOGY_STRING"].ToString()) == false)
													{
														vsSecMessage = vsSecMessage + dsMultipleTablePermission.Tables[0].Rows[0]["GENEALOGY_STRING"] + ".";
													}
													drRow["SEC_MESSAGE"] = vsSecMessage;
												}
												drrDenied = null;
											}
											else
											{

												drRow["OBJECT_PERMISSION"] = 1;
												// On a grant, the genealogy string is taken from the
												// first granting group row.
												drRow["GENEALOGY_STRING"] = drrGranted[0]["GENEALOGY_STRING"];
												drRow["SEC_MESSAGE"] = string.Empty;
											}
										}
										dsMultipleTablePermission = null;

									}
									drSelect = null;
								}

								else if (drRow["GENO_KEY"].ToString().Length > 0)
								{
									// Rows without OBJECT_RIGHTS repeat the same single-row and
									// multiple-row rules using vsResolvedColumn and
									// vsNoPermissionMessage. Here the genealogy string is appended
									// without the duplicate check.
									System.Data.DataRow[] drSelectRecord = dsLevelRights.Tables[1].Select("OBJECT_ID=" + System.Convert.ToInt32(drRow["GENO_KEY"].ToString()));
									if (drSelectRecord.Length == 1)
									{

										if (drSelectRecord[0].Table.Columns.Contains(vsResolvedColumn))
										{
											int.TryParse(drSelectRecord[0][vsResolvedColumn].ToString(), out viPermission);
											drRow["OBJECT_PERMISSION"] = viPermission;
											vsGenealogyString = string.Empty;
											if (dsLevelRights.Tables.Count > 2 && dsLevelRights.Tables[2].Rows.Count > 0)
											{
												System.Data.DataRow[] drrGenealogy = dsLevelRights.Tables[2].Select("GENO_KEY=" + System.Convert.ToInt32(drRow["GENO_KEY"].ToString()));
												if (drrGenealogy.Length > 0 && drrGenealogy[0]["GENEALOGY_STRING"].ToString().Length > 0)
												{
													drRow["GENEALOGY_STRING"] = drrGenealogy[0]["GENEALOGY_STRING"];
													vsGenealogyString = drrGenealogy[0]["GENEALOGY_STRING"].ToString();
												}
												drrGenealogy = null;
											}

											if (viPermission != 1)
											{
												drRow["SEC_MESSAGE"] = vsNoPermissionMessage + vsGenealogyString + ".";
											}
											else
											{
												drRow["SEC_MESSAGE"] = string.Empty;
											}
										}

									}
									else if (drSelectRecord.Length > 1)
									{
										System.Data.DataSet dsMultipleTablePermission = new System.Data.DataSet();
										dsMultipleTablePermission.Merge(drSelectRecord);
										dsMultipleTablePermission.AcceptChanges();
										if (dsMultipleTablePermission.Tables[0].Columns.Contains(vsResolvedColumn))
										{
											System.Data.DataRow[] drrGranted = dsMultipleTablePermission.Tables[0].Select(vsResolvedColumn + "= 1");

											if (drrGranted.Length == 0)
											{

												System.Data.DataRow[] drrDenied = dsMultipleTablePermission.Tables[0].Select(vsResolvedColumn + "= 0");
												if (drrDenied.Length == 0)
												{
													drRow["OBJECT_PERMISSION"] = 2;
													drRow["SEC_MESSAGE"] = vsNoPermissionMessage + dsMultipleTablePermission.Tables[0].Rows[0]["GENEALOGY_STRING"] + ".";

												}
												else
												{
													drRow["OBJECT_PERMISSION"] = 0;
													drRow["SEC_MESSAGE"] = vsNoPermissionMessage + dsMultipleTablePermission.Tables[0].Rows[0]["GENEALOGY_STRING"] + ".";
												}
												drrDenied = null;
											}
											else
											{
												drRow["OBJECT_PERMISSION"] = 1;
												drRow["GENEALOGY_STRING"] = drrGranted[0]["GENEALOGY_STRING"];
												drRow["SEC_MESSAGE"] = string.Empty;
											}

											drrGranted = null;

										}


									}
									drSelectRecord = null;
								}
							}
						}
						// AcceptChanges marks every row as unchanged after the rewrite. It is
						// called only when the group pass ran.
						rdsObjectAccess.AcceptChanges();
						drReapply = null;
					}
				}
			}

		}
		/// <summary>
		/// To Be Used After SM_ResolveSecurity
		/// </summary>
		private void SM_CheckViewOrEditSecurity(CSecurity.SecurityObjectType iObjectType, ref System.Data.DataSet rdsObjectAccess, string sLoginName, CSecurity.SecurityAccess iObjectAccess, CSecurity.SecurityAccessType iAccessType, ref string sPermission, ref string sMessage)
		{


			// sPermission collects comma-separated permission names, and each name is added only
			// if the string does not already contain it. A document set of several rows can
			// therefore report several names.
			var vsWhere = string.Empty;
			var vsObjectIds = string.Empty;
			WrenchSrvShared.CDBManager objDB = new WrenchSrvShared.CDBManager();
			{
				string[] argsSQL = new string[2];

				System.Data.DataSet dsDocStatus = new System.Data.DataSet();



				if (rdsObjectAccess == null || rdsObjectAccess.Tables.Count < 1 || rdsObjectAccess.Tables[0].Rows.Count < 1)
				{
					return;
				}

				// Only Documents are checked against DOC_INFO. Every other object type skips the
				// query and only sets sPermission and sMessage.
				if (iObjectType == CSecurity.SecurityObjectType.Documents)
				{
					// The id filter is built the same way as the run-id and GENO_KEY lists.
					// OBJECT_ID 4 gives " IDOC_ID = 4".
					if (rdsObjectAccess.Tables[0].Rows.Count == 1)
					{
						vsObjectIds = rdsObjectAccess.Tables[0].Rows[0]["OBJECT_ID"].ToString();
						if (vsObjectIds.Length > 0)
						{
							vsWhere = " IDOC_ID = " + vsObjectIds;
						}
					}
					else if (rdsObjectAccess.Tables[0].Rows.Count > 1)
					{
						// Builds an IDOC_ID list from OBJECT_ID, for example "IDOC_ID in(4,5)". An
						// empty id is skipped.
						foreach (System.Data.DataRow drRow in rdsObjectAccess.Tables[0].Rows)
						{
							if (vsObjectIds == string.Empty)
							{
								vsObjectIds = drRow["OBJECT_ID"].ToString();
							}
							else if (drRow["OBJECT_ID"].ToString().Length > 0)
							{
								vsObjectIds = vsObjectIds + "," + drRow["OBJECT_ID"];
							}
						}
						if (vsObjectIds.Length > 0)
						{
							vsWhere = " IDOC_ID in(" + vsObjectIds + ")";
						}
					}

					if (vsWhere.Length > 0)
					{

						argsSQL[0] = "SELECT DOC_STATUS,OBSOLETE_STATUS,IDOC_ID FROM DOC_INFO WHERE " + vsWhere;
						dsDocStatus = objDB.GetData(argsSQL);
						argsSQL = null;

						// If no status row comes back, the method returns before the OBJECT_RIGHTS
						// column is added and before sPermission is touched.
						if (dsDocStatus == null || dsDocStatus.Tables.Count < 1 || dsDocStatus.Tables[0].Rows.Count < 1)
						{
							return;
						}

						// The column is added as int only when it is missing, so values the caller
						// already placed in it are kept unless a row is overwritten below.
						if (rdsObjectAccess.Tables[0].Columns.Contains("OBJECT_RIGHTS") == false)
						{
							rdsObjectAccess.Tables[0].Columns.Add("OBJECT_RIGHTS", typeof(int));
						}
						System.Data.DataRow[] drSelect;
						foreach (System.Data.DataRow drRow in rdsObjectAccess.Tables[0].Rows)
						{
							if (drRow["OBJECT_ID"].ToString().Length > 0)
							{

								// OBJECT_ID goes through Convert.ToInt32 for the in-memory match
								// against IDOC_ID.
								drSelect = dsDocStatus.Tables[0].Select("IDOC_ID=" + System.Convert.ToInt32(drRow["OBJECT_ID"].ToString()));
								if (drSelect.Length > 0 && drSelect[0]["DOC_STATUS"].ToString().Length > 0)
								{
									// Only DOC_STATUS values 0, 1 and 3 are handled. Any other
									// status, or an empty one, leaves that row's OBJECT_RIGHTS and
									// sPermission unchanged.
									switch (System.Convert.ToInt32(drSelect[0]["DOC_STATUS"]))
									{
										case 0:
											// The six edit-like accesses take the edit name and
											// right. Among the rest, only View takes the view name
											// and right. Any other access leaves the row as it is.
											// The same split repeats for status 1 and status 3.
											switch (iObjectAccess)
											{
												case CSecurity.SecurityAccess.Edit:
												case CSecurity.SecurityAccess.AddMarkup:
												case CSecurity.SecurityAccess.AddComments:
												case CSecurity.SecurityAccess.CheckOut:
												case CSecurity.SecurityAccess.AddSpecter:
												case CSecurity.SecurityAccess.AddSquadCheckComments:
													// For example, View on rows with status 0 and status
													// 1, starting from "", gives
													// "CAN_VIEW_WORK_IN_PROGRESS,CAN_VIEW_TRANSMITTAL_RELEASED".
													// A second status-0 row adds nothing.
													if (sPermission.Length == 0)
													{
														sPermission = "CAN_EDIT_WORK_IN_PROGRESS";
													}
													else if (sPermission.Contains("CAN_EDIT_WORK_IN_PROGRESS") == false)
													{
														sPermission = sPermission + ",CAN_EDIT_WORK_IN_PROGRESS";
													}
													drRow["OBJECT_RIGHTS"] = (int)CSecurity.SecurityAccess.EditWorkinProgress;
													break;
												default:
													if (iObjectAccess == CSecurity.SecurityAccess.View)
													{
														if (sPermission.Length == 0)
														{
															sPermission = "CAN_VIEW_WORK_IN_PROGRESS";
														}
														else if (sPermission.Contains("CAN_VIEW_WORK_IN_PROGRESS") == false)
														{
															sPermission = sPermission + ",CAN_VIEW_WORK_IN_PROGRESS";
														}
														drRow["OBJECT_RIGHTS"] = (int)CSecurity.SecurityAccess.ViewWorkinProgress;
													}
													break;
											}
											break;
										case 1:
											switch (iObjectAccess)
											{
												case CSecurity.SecurityAccess.Edit:
												case CSecurity.SecurityAccess.AddMarkup:
												case CSecurity.SecurityAccess.AddComments:
												case CSecurity.SecurityAccess.CheckOut:
												case CSecurity.SecurityAccess.AddSpecter:
												case CSecurity.SecurityAccess.AddSquadCheckComments:
													if (sPermission.Length == 0)
													{

														sPermission = "CAN_EDIT_TRANSMITTAL_RELEASED";
													}
													else if (sPermission.Contains("CAN_EDIT_TRANSMITTAL_RELEASED") == false)
													{
														sPermission = sPermission + ",CAN_EDIT_TRANSMITTAL_RELEASED";
													}
													drRow["OBJECT_RIGHTS"] = (int)CSecurity.SecurityAccess.EditTransmittalReleased;
													break;
												default:
													if (iObjectAccess == CSecurity.SecurityAccess.View)
													{
														if (sPermission.Length == 0)
														{

															sPermission = "CAN_VIEW_TRANSMITTAL_RELEASED";

														}
														else if (sPermission.Contains("CAN_VIEW_TRANSMITTAL_RELEASED") == false)
														{

															sPermission = sPermission + ",CAN_VIEW_TRANSMITTAL_RELEASED";
														}
														drRow["OBJECT_RIGHTS"] = (int)CSecurity.SecurityAccess.ViewTransmittalReleased;

													}
													break;
											}
											break;
										case 3:
											switch (iObjectAccess)
											{
												case CSecurity.SecurityAccess.Edit:
												case CSecurity.SecurityAccess.AddMarkup:
												case CSecurity.SecurityAccess.AddComments:
												case CSecurity.SecurityAccess.CheckOut:
												case CSecurity.SecurityAccess.AddSpecter:
												case CSecurity.SecurityAccess.AddSquadCheckComments:
													if (sPermission.Length == 0)
													{

														sPermission = "CAN_EDIT_WORKFLOW_COMPLETED";
													}
													else if (sPermission.Contains("CAN_EDIT_WORKFLOW_COMPLETED") == false)
													{
														sPermission = sPermission + ",CAN_EDIT_WORKFLOW_COMPLETED";
													}
													// For status 3, OBSOLETE_STATUS 1 selects the
													// obsolete right. Any other value, or an empty one,
													// selects the workflow-completed right.
													if (drSelect[0]["OBSOLETE_STATUS"].ToString().Length > 0)
													{
														if (System.Convert.ToInt32(drSelect[0]["OBSOLETE_STATUS"].ToString()) == 1)
														{
															drRow["OBJECT_RIGHTS"] = (int)CSecurity.SecurityAccess.EditObsoletedocuments;
														}
														else
														{
															drRow["OBJECT_RIGHTS"] = (int)CSecurity.SecurityAccess.EditWorkflowCompleted;
														}
													}
													else
													{
														drRow["OBJECT_RIGHTS"] = (int)CSecurity.SecurityAccess.EditWorkflowCompleted;
													}

													break;
												default:
													if (iObjectAccess == CSecurity.SecurityAccess.View)
													{
														if (sPermission.Length == 0)
														{

															sPermission = "CAN_VIEW_WORKFLOW_COMPLETED";
														}
														else if (sPermission.Contains("CAN_VIEW_WORKFLOW_COMPLETED") == false)
														{

															sPermission = sPermission + ",CAN_VIEW_WORKFLOW_COMPLETED";
														}
														if (drSelect[0]["OBSOLETE_STATUS"].ToString().Length > 0)
														{
															if (System.Convert.ToInt32(drSelect[0]["OBSOLETE_STATUS"].ToString()) == 1)
															{
																drRow["OBJECT_RIGHTS"] = (int)CSecurity.SecurityAccess.ViewObsoletedocuments;

															}
															else
															{
																drRow["OBJECT_RIGHTS"] = (int)CSecurity.SecurityAccess.ViewWorkflowCompleted;
															}
														}
														else
														{
															drRow["OBJECT_RIGHTS"] = (int)CSecurity.SecurityAccess.ViewWorkflowCompleted;
														}

													}
													break;
											}
											break;
									}
								}
								drSelect = null;
							}
						}
						// The changes to OBJECT_RIGHTS are accepted so the rows no longer show as
						// modified.
						rdsObjectAccess.AcceptChanges();
					}

				}
				else
				{
					// The module name comes from column 1 of SecurityModuleRightsMsg at row
					// (int)iObjectType - 1, so enum value 1 reads row 0.
					string vsModuleName = CSecurity.CSecurityMsg.SecurityModuleRightsMsg[(int)iObjectType - 1, 1];

					// This branch overwrites sPermission and sMessage instead of appending.
					// Accesses other than Edit and View leave both strings untouched.
					if (iObjectAccess == CSecurity.SecurityAccess.Edit)
					{
						sPermission = "CAN_EDIT";

						// Object-level messages name the module and end with a period. Every other
						// access type gets genealogy wording that ends with a colon. Project uses
						// "manage" in place of "edit".
						if (iAccessType == CSecurity.SecurityAccessType.Object)
						{
							if (iObjectType == CSecurity.SecurityObjectType.Project)
							{
								sMessage = "You do not have manage permission in this " + vsModuleName + ".";
							}
							else
							{
								sMessage = "You do not have edit permission in this " + vsModuleName + ".";
							}
						}
						else
						{
							if (iObjectType == CSecurity.SecurityObjectType.Project)
							{
								sMessage = "You do not have manage permission in this genealogy:";
							}
							else
							{
								sMessage = "You do not have edit permission in this genealogy:";
							}
						}
					}
					else if (iObjectAccess == CSecurity.SecurityAccess.View)
					{
						sPermission = "CAN_VIEW";
						if (iAccessType == CSecurity.SecurityAccessType.Object)
						{
							sMessage = "You do not have view permission in this " + vsModuleName + ".";
						}
						else
						{
							sMessage = "You do not have view permission in this genealogy:";
						}
					}
				}
			}
		}
	}
}
